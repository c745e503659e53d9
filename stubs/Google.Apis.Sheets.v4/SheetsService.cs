// Stand-in for the Google Sheets client, which here stands for the licence server: only what the licence check
// calls. It always refuses: every read answers no rows, whatever the range or the serial code asked about.
using System.Collections.Generic;
using Google.Apis.Services;
using Google.Apis.Sheets.v4.Data;

namespace Google.Apis.Sheets.v4
{
    public class SheetsService
    {
        public SheetsService(BaseClientService.Initializer initializer)
        {
            Spreadsheets = new SpreadsheetsResource();
        }

        public SpreadsheetsResource Spreadsheets { get; }

        public static class Scope
        {
            public const string Spreadsheets = "https://www.googleapis.com/auth/spreadsheets";
        }
    }

    public class SpreadsheetsResource
    {
        public ValuesResource Values { get; } = new ValuesResource();

        public class ValuesResource
        {
            public GetRequest Get(string spreadsheetId, string range)
            {
                return new GetRequest();
            }

            public class GetRequest
            {
                public ValueRange Execute()
                {
                    return new ValueRange();
                }
            }
        }
    }
}

namespace Google.Apis.Sheets.v4.Data
{
    public class ValueRange
    {
        public IList<IList<object>> Values { get; set; }
    }
}
