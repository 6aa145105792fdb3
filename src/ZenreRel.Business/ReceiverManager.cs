using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ZenreRel.Business.Helpers;
using ZenreRel.Types;

namespace ZenreRel.Business
{
    /// <summary>
    /// Lists and records the receiver configurations kept by the admin web service.
    /// </summary>
    public class ReceiverManager
    {
        public async Task<List<ReceiverConfig>> GetReceiverConfigurations(int siteID, string adminApiUrl)
        {
            using (var httpClient = new HttpClient())
            {
                var response = await httpClient.GetAsync(adminApiUrl.TrimEnd('/') + "/sites/" + siteID + "/receiverconfigs");
                response.EnsureSuccessStatusCode();

                return UtilityHelper.DeserializeJson<List<ReceiverConfig>>(await response.Content.ReadAsStringAsync());
            }
        }

        /// <summary>
        /// ReceiverConfig's JsonIgnore members are left out of what is sent. A refused save fails
        /// the task.
        /// </summary>
        public async Task SaveReceiverConfiguration(ReceiverConfig receiverConfig, string adminApiUrl)
        {
            using (var httpClient = new HttpClient())
            {
                var content = new StringContent(UtilityHelper.SerializeJson(receiverConfig), Encoding.UTF8, "application/json");
                var response = await httpClient.PostAsync(adminApiUrl.TrimEnd('/') + "/receiverconfigs", content);
                response.EnsureSuccessStatusCode();
            }
        }
    }
}
