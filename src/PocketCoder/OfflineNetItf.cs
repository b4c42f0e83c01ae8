/*
 * Implements the network interface with empty methods, so starting, stopping, sending and the
 * remote module list request all do nothing and no socket is opened.
 */
using System;
using Entities;
using PocketCoder.LogFile;


namespace PocketCoder
{
    class OfflineNetItf: NetKernInterface
    {
        public void netInit(Int32 port, String Multicastgroup, KernNetInterface myKern)
        {
        }

        public void netKill()
        {
        }
        public void send(NetData data)
        {
        }
        public void getRemoteModuleList()
        {
            //just do nothing, no-one is there to answer ;-)
        }
    }
}
