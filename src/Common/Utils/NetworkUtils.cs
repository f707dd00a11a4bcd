/*
 * Small network helpers that split a host:port string and turn Unity's reachability state into a
 * short label, with any unlisted state reported the same as NotReachable.
 */
using System;
using UnityEngine;
// ReSharper disable SwitchStatementMissingSomeEnumCasesNoDefault

namespace Hotfix.Common.Utils
{
    public static class NetworkUtils
    {
        public static (string serverIp, int serverPort) SplitSocketAddress(string socketAddress)
        {
            // "host:8080" gives ("host", 8080); without a colon the index 1 access throws, and a
            // non-numeric port makes int.Parse throw.
            var serverArr = socketAddress.Split(':');
            return (serverArr[0], int.Parse(serverArr[1]));
        }

        public static string GetNetworkReachabilityType()
        {
            switch (Application.internetReachability)
            {
                case NetworkReachability.ReachableViaCarrierDataNetwork:
                    return "CarrierDataNetwork";
                case NetworkReachability.ReachableViaLocalAreaNetwork:
                    return "WiFi";
                case NetworkReachability.NotReachable:
                    return "None";
                default:
                    return "None";
            }
        }
    }
}
