/*
 * Pairs a token string with the user it belongs to.
 */
namespace Pridabex.LIMS.Models
{
    public class TokenWrapper
    {
        public string Token { get; set; }
        public User User { get; set; }
    }
}
