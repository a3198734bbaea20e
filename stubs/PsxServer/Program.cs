// Stand-in for the network server of the PSX simulator: no simulation, it keeps the Q variables and passes lines between clients.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

int port = args.Length > 0 ? int.Parse(args[0]) : 10747;
Dictionary<string, string> variables = new Dictionary<string, string>();
List<StreamWriter> clients = new List<StreamWriter>();
TcpListener listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("PSX stand-in on 127.0.0.1:" + port + ": each line typed here (Qi191=198359) goes to every client");
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        Pass(null, line);
    }
}) { IsBackground = true }.Start();
for (int id = 1; ; id++)
{
    TcpClient client = listener.AcceptTcpClient();
    int clientId = id;
    new Thread(() => Serve(client, clientId)) { IsBackground = true }.Start();
}

void Serve(TcpClient client, int id)
{
    StreamReader reader = new StreamReader(client.GetStream());
    StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
    lock (clients)
    {
        writer.WriteLine("id=" + id);
        writer.WriteLine("version=10.0.0");
        foreach (KeyValuePair<string, string> variable in variables)
        {
            writer.WriteLine(variable.Key + "=" + variable.Value);
        }
        clients.Add(writer);
    }
    try
    {
        string line;
        while ((line = reader.ReadLine()) != null && line != "exit")
        {
            if (line.StartsWith("Q") || line.StartsWith("addon="))
            {
                Pass(writer, line);
            }
        }
    }
    catch (IOException)
    {
    }
    lock (clients)
    {
        clients.Remove(writer);
    }
    client.Close();
}

void Pass(StreamWriter sender, string line)
{
    lock (clients)
    {
        string[] pair = line.Split('=', 2);
        if (line.StartsWith("Q") && pair.Length == 2)
        {
            variables[pair[0]] = pair[1];
        }
        foreach (StreamWriter writer in clients)
        {
            if (writer != sender)
            {
                try
                {
                    writer.WriteLine(line);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
