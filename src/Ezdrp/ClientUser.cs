/*
 * A configured Computer and Login pair, printed as Computer\Login, e.g. PC01\jkowalski.
 */
namespace Service.Ezdrp
{
    public class ClientUser
    {
        public string Computer { get; set; }
        public string Login { get; set; }

        public override string ToString()
        {
            return $"{Computer}\\{Login}";
        }
    }
}
