/*
 * Empty base class shared by all typed server replies.
 */
namespace syreFen.Models
{
    public class ServerResponse
    {
        public ServerResponse() { }
    }
}
