/*
 * Expands a start-to-end IP address range into a list of address strings when an instance is
 * constructed, with an optional cap on how many addresses are taken. HitMaxIps reports whether the
 * cap cut the range short. NetmaskToBits converts a fixed set of dotted masks to prefix lengths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace NetworkDetectiveHelper.Util
{
    public class StructIpRange
    {
        private int _maxIps = -1;
        private bool _hitMaxIps = false;
        private IPAddress _start;
        private IPAddress _end;
        private List<string> _ipRange;




        public bool HitMaxIps { get { return _hitMaxIps; } set { _hitMaxIps = value; } }
        public IPAddress Start { get { return _start; } set { _start = value; } }
        public IPAddress End { get { return _end; } set { _end = value; } }
        public List<string> IpRange { get { return _ipRange; } set { _ipRange = value; } }

        /// <summary>
        /// Every constructor fills IpRange at once. Changing Start or End later does not update
        /// IpRange unless BuildIpList is called again and its result assigned.
        /// </summary>
        public StructIpRange(IPAddress startIp, IPAddress endIp, int maxIps)
        {
            _maxIps = maxIps;
            _start = startIp;
            _end = endIp;
            _ipRange = BuildIpList();
        }

        public StructIpRange(IPAddress startIp, IPAddress endIp)
        {
            _maxIps = -1;
            _start = startIp;
            _end = endIp;
            _ipRange = BuildIpList();
        }
        public StructIpRange(string startIp, string endIp)
        {
            _maxIps = -1;
            // IPAddress.Parse throws on null or malformed text, so this constructor does not
            // return an object for bad input.
            _start = IPAddress.Parse(startIp);
            _end = IPAddress.Parse(endIp);
            _ipRange = BuildIpList();
        }


        public List<string> BuildIpList()
        {
            List<string> results = new List<string>();
            _hitMaxIps = false;

            uint s = NetUtil.ipToUint(_start.GetAddressBytes());
            uint e = NetUtil.ipToUint(_end.GetAddressBytes());
            int iCount = 0;

            while (s <= e)
            {
                IPAddress newAddr = new IPAddress(NetUtil.reverseBytesArray(s));
                string newIp = newAddr.ToString();
                
                // Contains scans the whole list on each step, so the cost grows with the square of
                // the range size.
                if (results.Contains(newIp) == false) results.Add(newIp);
                if (_maxIps > 0)
                {
                    // A cap of N returns at most N addresses; HitMaxIps is set only when the range
                    // holds more. A cap of zero or less means no limit.
                    if (++iCount >= _maxIps)
                    {
                        _hitMaxIps = s < e;
                        break;
                    }
                }
                // Stopping at the end keeps s++ from wrapping past 255.255.255.255.
                if (s == e) break;
                s++;
            }
            return results;
        }
        public static int NetmaskToBits(string netmask)
        {
            if (netmask == "255.255.255.0") return 24;
            if (netmask == "255.255.255.128") return 25;
            if (netmask == "255.255.255.192") return 26;
            if (netmask == "255.255.255.224") return 27;
            if (netmask == "255.255.255.240") return 28;
            if (netmask == "255.255.255.248") return 29;
            if (netmask == "255.255.255.252") return 30;
            if (netmask == "255.255.255.254") return 31;
            return -1;
        }

    }
}
