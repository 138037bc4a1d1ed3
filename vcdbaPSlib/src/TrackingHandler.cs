using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Metadata;
using System.Runtime.Remoting.Services;
using System.Runtime.Remoting.Proxies;

namespace vcdbaPSlib
{
    /// <summary>
    /// Implementation of ITrackingHandler - Implements a simple TrackingHandler.
    /// </summary>
    public class TrackingHandler : ITrackingHandler
    {        
        /// <summary>
        /// Callback when a MarshalByRefObject or a well known object is marshaled
        /// </summary>
        /// <param name="obj">The Marshaled object instance</param>
        /// <param name="or">The objref for the marshaled instance</param>
        public void MarshaledObject(Object obj, ObjRef or)
        {
            // Prints details of each object marshaled through remoting to the console, which is
            // useful only when this handler is registered with TrackingServices.
            Console.WriteLine("Tracking: An instance of {0} was marshaled. The instance HashCode is: {1}",
                obj.ToString(), obj.GetHashCode().ToString());

            Console.WriteLine("ObjRef dump:");

            // Each ObjRef part may be absent, so each one is printed only if present.
            if (or.ChannelInfo != null)
            {
                Console.WriteLine("  -- ChannelInfo: ");
                DumpChannelInfo(or.ChannelInfo);
            }

            if (or.EnvoyInfo != null)
            {
                Console.WriteLine("  -- EnvoyInfo: " + or.EnvoyInfo.ToString());
            }

            if (or.TypeInfo != null)
            {
                Console.WriteLine("  -- TypeInfo: " + or.TypeInfo.ToString());
                Console.WriteLine("      -- " + or.TypeInfo.TypeName);
            }

            if (or.URI != null)
            {
                Console.WriteLine("  -- URI: " + or.URI.ToString());
            }
        }

        /// <summary>
        /// Method to dump a ChannelInfo
        /// </summary>
        /// <param name="info"></param>
        private void DumpChannelInfo(IChannelInfo info)
        {
            // Only ChannelDataStore entries carry URIs; other channel data objects are skipped.
            foreach (object obj in info.ChannelData)
            {
                if (obj is ChannelDataStore)
                {
                    foreach (string uri in ((ChannelDataStore)obj).ChannelUris)
                    {
                        Console.WriteLine("      -- ChannelUris:" + uri);
                    }
                }
            }
        }

        /// <summary>
        /// Callback when a MarshalByRefObject or a well known object is unmarshaled
        /// </summary>
        /// <param name="obj">The Unmarshaled object instance</param>
        /// <param name="or">The objref for the Unmarshaled instance</param>
        public void UnmarshaledObject(Object obj, ObjRef or)
        {
            // The hash code makes it possible to pair this line with the marshal line for the same
            // instance.
            Console.WriteLine("Tracking: An instance of {0} was unmarshaled. The instance HashCode is: {1}",
                obj.ToString(), obj.GetHashCode().ToString());
        }

        /// <summary>
        /// Callback when a remote call to a MarshalByRefObject or a well known object that was
        ///    marshaled as client endpoint is disconnected
        /// </summary>
        /// <param name="obj">The disconnected object instance</param>
        public void DisconnectedObject(Object obj)
        {
            Console.WriteLine("Tracking: An instance of {0} was disconnected. The instance HashCode is: {1}",
                obj.ToString(), obj.GetHashCode().ToString());
        }
    }
}
