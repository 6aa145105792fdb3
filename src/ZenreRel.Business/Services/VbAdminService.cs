using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using ZenreRel.Business.Helpers;
using ZenreRel.Types;

namespace ZenreRel.Business.Services
{
    /// <summary>
    /// Reads the sites from the admin web service at the given URL.
    /// </summary>
    public class VbAdminService
    {
        private readonly string _adminApiUrl;

        public VbAdminService(string adminApiUrl)
        {
            _adminApiUrl = adminApiUrl;
        }

        public async Task<List<Site>> GetSites()
        {
            using (var httpClient = new HttpClient())
            {
                var response = await httpClient.GetAsync(_adminApiUrl.TrimEnd('/') + "/sites");
                // Throws HttpRequestException on a non-success status, so an error body is never
                // parsed as a site list.
                response.EnsureSuccessStatusCode();

                return UtilityHelper.DeserializeJson<List<Site>>(await response.Content.ReadAsStringAsync());
            }
        }
    }
}
