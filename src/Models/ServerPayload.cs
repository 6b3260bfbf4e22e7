/*
 * Empty base class shared by all request payloads sent to the server.
 */
namespace syreFen.Models
{
    public class ServerPayload
    {
        public ServerPayload() { }
    }
}
