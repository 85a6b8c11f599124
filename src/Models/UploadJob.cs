/*
 * Describes one batch of scanned files from a single user's upload subdirectory. Each instance
 * gets a fresh Guid, which tags its log lines.
 */
using Service.Ezdrp;
using System;
using System.Collections.Generic;

namespace Service.Models
{
    public class UploadJob
    {
        public ClientUser User { get; init; }
        public Guid Id { get; } = Guid.NewGuid();
        public string UploadDir { get; init; }
        public readonly List<UploadItem> Items = new();

        public UploadJob(ClientUser user, string uploadDir)
        {
            User = user;
            UploadDir = uploadDir;
        }

        /// <summary>
        /// Removes the directory only when no files remain directly in it, deleting any
        /// subdirectories recursively; I/O errors are ignored and leave the directory in place.
        /// </summary>
        public void CleanUploadDirectory()
        {
            try
            {
                if (Directory.GetFiles(UploadDir).Length == 0)
                {
                    Directory.Delete(UploadDir, true);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
