/*
 * Request and reply types for sending a debug string for a VIN and an integer id to the server,
 * with a success flag in the reply.
 */
using nordaNo.Models;
using Newtonsoft.Json;
using static Operation;

namespace syreFen.Models
{
    public class ServerDebugResponse : ServerResponse
    {
        [JsonProperty]
        public bool Success { get; set; }
    }

    public class ServerDebugPayload : ServerPayload
    {
        [JsonProperty]
        public int Id { get; private set; }

        [JsonProperty]
        public string VIN { get; private set; }

        [JsonProperty]
        public string Debug { get; private set; }

        public ServerDebugPayload(int id, string vin, string debug)
        {
            Id = id;
            VIN = vin;
            Debug = debug;
        }
    }
}
