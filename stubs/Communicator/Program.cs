/*
 * The communicator stand-in's command line: Communicator.exe <port> <contacts file>, then typed
 * commands on standard input (see CommunicatorServer). "quit" stops it; at the end of input it
 * goes on serving until it is killed.
 */
using System;

namespace Communicator
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            CommunicatorServer server = new CommunicatorServer(int.Parse(args[0]), args[1], Console.Out);
            server.Start();
            string strLine;
            while ((strLine = Console.ReadLine()) != null)
            {
                if (strLine.Trim() == "quit")
                {
                    server.Stop();
                    return;
                }
                if (strLine.Trim().Length > 0)
                {
                    server.Execute(strLine);
                }
            }
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
