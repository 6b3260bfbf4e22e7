/*
 * Server reply that reports the current build number and the minimum accepted build.
 */
using Newtonsoft.Json;

namespace syreFen.Models
{
    public class ServerBuildResponse : ServerResponse
    {
        [JsonProperty]
        public int Build { get; set; }

        [JsonProperty]
        public int MinBuild { get; set; }
    }
}
