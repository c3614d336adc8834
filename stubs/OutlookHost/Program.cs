/*
 * The Outlook host stand-in's command line: OutlookHost.exe <mailbox file>, then typed commands
 * on standard input (see Host) until "quit" or the end of input.
 */
using System;

namespace OutlookHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Host host = new Host(Console.Out);
            host.Start(args[0]);
            string strLine;
            do
            {
                strLine = Console.ReadLine();
                if (strLine != null && Console.IsInputRedirected)
                {
                    Console.WriteLine("> " + strLine);
                }
            }
            while (host.Execute(strLine ?? "quit"));
        }
    }
}
