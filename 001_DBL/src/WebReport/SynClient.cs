using System;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;

using ApiClient;

namespace DBL.WebReport
{
    public class SynClient
    {
        /// <summary>
        /// As async void, this returns to the caller at the first await, and the caller cannot
        /// await it. It loops only when syncsrv is on or apiurl is set.
        /// </summary>
        public static async void SynClientDB(CancellationToken token)
        {
            if (AppSetting.syncsrv || AppSetting.apiurl != "")
            {           
                string uri = "api/Transactions/MaxUpdate?AppID="+AppSetting.appid.Trim();
                
                while (!token.IsCancellationRequested)
                {
                    //====================
                    // Create Client obj
                    //===================
                   var rs = await new AppClient(AppSetting.appid, AppSetting.seckey) { URI = AppSetting.apiurl }.Get(uri);
                    if (rs != null && rs.IsSuccessStatusCode)
                    {
                        var result = await rs.Content.ReadAsStringAsync();
                        if(result != null && result != "")
                        {
                            //====================
                            // Create DAL
                            //=====================
                            DAL.RepDBSync rpDAL = new DAL.RepDBSync();

                            // The response body must be an integer. It is passed to SyncReport;
                            // any other text skips this pass, and the next one asks again.
                            int MaxDat;
                            var lstrep = int.TryParse(result, out MaxDat) ? rpDAL.SyncReport(AppSetting.appid, MaxDat) : null;
                            if (lstrep != null && lstrep.Count > 0)
                            {
                                // The post result is not checked, so the next pass asks the server
                                // again for its value.
                                var msg = await new AppClient(AppSetting.appid, AppSetting.seckey) { URI = AppSetting.apiurl }.Post("api/Transactions", lstrep);
                            }
                        }
                    }

                    // Wait for X minutes based on the Request setting in the system                  
                    await Task.Delay(AppSetting.synctm * 60000);
                }
            }
        }
    }
}
