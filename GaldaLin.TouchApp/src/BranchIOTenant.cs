/*
 * Holds one tenant record that Newtonsoft.Json reads from or writes to JSON, with each property
 * bound to a JSON key of the same name.
 */
using Newtonsoft.Json;

namespace GaldaLin.TouchApp
{
    public class BranchIOTenant
    {

        [JsonProperty("Id")]
        public int Id { get; set; }

        [JsonProperty("Url")]
        public string Url { get; set; }

        [JsonProperty("Avatar")]
        public string Avatar { get; set; }

        [JsonProperty("SplashImage")]
        public string SplashImage { get; set; }

        [JsonProperty("FooterUrl")]
        public string FooterUrl { get; set; }

    }
}
