namespace ezd.api.App.MODEL.Dto
{
    /// <summary>
    /// Answer of an EZD API call; ResultStatus -1 means failure.
    /// </summary>
    public class ResultDto
    {
        public int ResultStatus { get; set; }
        public string ResultMessage { get; set; }
    }
}
