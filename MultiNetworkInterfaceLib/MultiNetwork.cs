/*
 * Scans the machine's network adapters and collects one record per IPv4 address for each Wi-Fi or
 * Ethernet adapter that is up. A single call to SearchNetwork raises OnChangedNetworkInterface for
 * every record as it is found, then OnStopNetworkInterface once with the full list.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Collections.Generic;

namespace MultiNetworkInterfaceLib
{
    public class MultiNetwork
    {
        /// <summary>
        /// SearchNetwork clears this list rather than replacing it, so the list passed to
        /// OnStopNetworkInterface is the same instance that the next search empties and refills.
        /// </summary>
        List<InterfaceModel> interfaceModels = new List<InterfaceModel>();
        List<NetworkInterface> active;

        public delegate void ChangedNetworkInterface(NetworkInterface networkInterface);
        public event ChangedNetworkInterface OnChangedNetworkInterface;

        public delegate void StopNetworkInterface(List<InterfaceModel> interfaceModels);
        public event StopNetworkInterface OnStopNetworkInterface;

        public void SearchNetwork()
        {
            interfaceModels.Clear();
            NetworkInterface[] netAdapters = NetworkInterface.GetAllNetworkInterfaces();
            active = new List<NetworkInterface>();
            foreach (NetworkInterface adapter in netAdapters)
            {
                // Loopback, tunnel and other adapter types are skipped, as are any adapters that
                // are not up.
                if ((adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                    adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet) &&
                    adapter.OperationalStatus == OperationalStatus.Up)
                {
                    IPInterfaceProperties ip = adapter.GetIPProperties();
                    UnicastIPAddressInformationCollection uniCast = ip.UnicastAddresses;
                    foreach (UnicastIPAddressInformation uni in uniCast)
                    {
                        // Only IPv4 addresses count, so an adapter with two IPv4 addresses raises
                        // the event twice and yields two records.
                        if (uni.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            OnChangedNetworkInterface?.Invoke(adapter);
                            // The MAC is written as hyphen-joined hex bytes, for example
                            // 00-1A-2B-3C-4D-5E.
                            interfaceModels.Add(new InterfaceModel()
                            {
                                Address = uni.Address.ToString(),
                                Name = adapter.Name,
                                MAC = BitConverter.ToString(adapter.GetPhysicalAddress().GetAddressBytes())
                            });
                        }
                    }
                }

            }
            // This is raised even when no adapter matched, with an empty list.
            OnStopNetworkInterface?.Invoke(interfaceModels);
        }
    }
}
