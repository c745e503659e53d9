/*
 * Checks a serial code against rows of a Google Sheets spreadsheet and keeps the outcome as a
 * license level, a description and a Valid flag. PelvatroVerif passes the serial to
 * NetworkVerification.Verify, which authorizes with the OAuth client file under StreamingAssets
 * and, if a TCP test connection succeeds, reads the sheet. Verify returns the serial and a
 * "level:description" string, and PelvatroVerif splits that string on ':' to fill its properties.
 */
using System;
using System.Threading;
using System.Linq;
using System.Net.Sockets;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Util.Store;
using Google.Apis.Sheets.v4;
using Google.Apis.Services;
using Google.Apis.Sheets.v4.Data;
using Google.Apis.Auth.OAuth2.Responses;
using UnityEngine;

namespace VeldaVio.DynamixelForUnity.x64
{
    public class PelvatroVerif
    {
        public string Email { get;private set; }
        public string ClassName { get;private set; }
        public string Description {get;private set; }
        public bool Valid { get;private set; }
        public string Message {get;private set;}
        public string ExpiredDate {get;private set;}
        /// <summary>
        /// Passed as the spreadsheet identifier in the Sheets values query.
        /// </summary>
        internal const string spreadsheetID = "YOUR_SPREADSHEET_ID";

        public string SNCode { get;private set; }
    /// <summary>
    /// Starts unlicensed with empty strings, so Valid stays false until Verify runs.
    /// </summary>
    public PelvatroVerif()
    {
            Email = "";
            SNCode = "";
            ClassName = "";
            Description = "";
            Valid = false;
            Message = "";
            ExpiredDate = "";
    }
    /// <summary>
    /// Runs the full network check inside the constructor, so creating one blocks until
    /// authorization and the sheet query finish.
    /// </summary>
    public PelvatroVerif(string email,string snCode)
        {
            Verify(email,snCode,false);
    }

        public string Verify(string email,string snCode,bool forceRenew)
        {
            this.Email = email;
            this.SNCode = snCode;
            return VerificationProcess(forceRenew);
        }
        /// <summary>
        /// Returns Message: empty for a found serial, including an expired one, and
        /// "invalid_serial_code" otherwise.
        /// </summary>
        private string VerificationProcess(bool forceRenew,CancellationToken cancellationToken = default)
        {
            string[] nvOutput = NetworkVerification.Verify(SNCode, forceRenew, cancellationToken).ClassLevelAndDescription.Split(':');
            try
            {
                ClassName = nvOutput[0];
                Description = nvOutput[1];
                // Only the expired and not-found levels are invalid, so any other level, including
                // "undefined", counts as valid.
                Valid = (nvOutput[0] == "datexp" || nvOutput[0] == "notfound") ? false : true;
                ExpiredDate = Description;
                Message = nvOutput[0] == "notfound" ? "invalid_serial_code" : "";
            }
            catch (IndexOutOfRangeException)
            {
                // Reached when the output has no ':'; a description that contains ':' is instead
                // cut at its first colon.
                Valid = false;
                Message = "invalid_serial_code";
            }
            return Message;
        }
    }
    #region NetworkVerification
    public static class NetworkVerification
    {
            /// <summary>
            /// Runs a new TCP test each time it is read, using the address from the project
            /// settings.
            /// </summary>
            public static bool hasInternet => TestConnection(Properties.Settings.Default.ConnectionTestAddress);
            public static VerificationOutput Verify(string snCode,bool forceRenew=false,CancellationToken cancellationToken = default)
            {
                // These defaults are returned unchanged when there is no connection, the sheet is
                // empty or no row matches.
                string local_sn="dxr",local_lv="notfound",local_dsc="invalid_serial_code";
                UserCredential net_credential;

                // Authorization blocks on .Result, and a missing credential file throws before the
                // connection test runs.
                using (var stream = new System.IO.FileStream(Application.streamingAssetsPath + "/OAuthToken/ucred.json", System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    net_credential = GoogleWebAuthorizationBroker.AuthorizeAsync(
                                GoogleClientSecrets.Load(stream).Secrets,
                                new[] { SheetsService.Scope.Spreadsheets },
                                "user",
                                cancellationToken,
                                new FileDataStore(Application.streamingAssetsPath + "/OAuthToken",forceRenew),
                                null).Result;
                }
                if (hasInternet)
                {
                    // Create the Sheets API service
                    var service = new SheetsService(new BaseClientService.Initializer
                    {
                        HttpClientInitializer = net_credential,
                        ApplicationName = "VIDNA Library"
                    });
                    // Read data from the spreadsheet
                    var range = "DynamixelForUnity_Classified!A2:H";  // Specify the range you want to read
                    // Execute is synchronous, so the calling thread waits for the sheet response.
                    var response = service.Spreadsheets.Values.Get(PelvatroVerif.spreadsheetID, range).Execute();
                    var values = response.Values;
                    if (values != null && values.Count > 0)
                    {
                        foreach (var row in values)
                        {
                            if (row.Count == 0) continue;
                            // Column B holds the serial. Matching does not stop at the first hit,
                            // so a later matching row overwrites an earlier unexpired one.
                            if (row[1].ToString() == snCode)
                            {
                                local_sn = row[1].ToString();
                                // Column C's code is mapped to a level name, and any unlisted code
                                // gives "undefined".
                                switch (row[2].ToString())
                                {
                                    case "b":
                                        local_lv = "basic";
                                        break;

                                    case "st":
                                        local_lv = "standard";
                                        break;
                                    case "pro":
                                        local_lv = "professional";
                                        break;
                                
                                    default:
                                        local_lv = "undefined";
                                        break;
                                }
                                local_dsc = row[3].ToString();
                                // Convert.ToDateTime throws on text that is not a date. An expired
                                // match stops the scan with the "datexp" level.
                                if (Convert.ToDateTime(local_dsc) < DateTime.Now)
                                {
                                    //expired:日付
                                    local_lv = "datexp";
                                    break;
                                }
                            }
                    
                        }
                    }else
                    {
                        Debug.Log("Data not found.");
                    }
                }else{
                    Debug.Log("Internet connection is not available");
                }
                // The level and description are joined with ':' for PelvatroVerif to split.
                return new VerificationOutput(local_sn,local_lv+":"+local_dsc);
        }
        public static bool TestConnection(string ip="8.8.8.8",int port=53)
        {
            try
            {
            using (TcpClient client = new TcpClient())
            {
                var result = client.BeginConnect(ip, port, null, null);
                // Waits up to three seconds, then judges success only by whether the client is
                // connected; any exception is logged and counts as no connection.
                result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(3));
                    if (client.Connected)
                    {
                        client.EndConnect(result);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.Log(ex);
                return false;
            }
        }
    }
    #endregion
    /// <summary>
    /// Carries the matched serial and the "level:description" string from
    /// NetworkVerification.Verify.
    /// </summary>
    public class VerificationOutput
    {
        public string SerialNumber;
        public string ClassLevelAndDescription;
        public VerificationOutput(string SN, string Description)
        {
            this.SerialNumber = SN;
            this.ClassLevelAndDescription = Description;
        }
    }
}
