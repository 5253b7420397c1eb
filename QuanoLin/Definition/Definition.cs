/*
 * Groups compile-time constants by purpose: switches for each log level, the request host for each
 * environment, the broker icon sub-folder and the broker list handler path. Because they are
 * const, their values are copied into calling code when it is compiled.
 */
using Xamarin.Forms;

namespace QuanoLin.Definition
{
    public class Definition
    {
        public static class PARAM
        {
            public const bool ShowLogTrace = true;
            public const bool ShowLogDebug = true;
            public const bool ShowLogInfo = true;
            public const bool ShowLogWarn = true;
            public const bool ShowLogError = true;
            public const bool ShowLogFatal = true;
        }

        public static class DOMAIN
        {
            /// <summary>
            /// All three environments currently point to the same host.
            /// </summary>
            public const string InfoReq_Prod = "http://www.tokenhost.example";
            public const string InfoReq_Alpha = "http://www.tokenhost.example";
            public const string InfoReq_Dev = "http://www.tokenhost.example";
        }

        public static class SUBPATH
        {
            public const string BrokerIcon = "BrokerIcons/";
        }

        public static class URLPATH
        {
            public const string MobileConfig = "ASDBHandler/UserGetBrokerList2.aspx"; 
        }



    }
}
