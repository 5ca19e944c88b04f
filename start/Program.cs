using System;
using UnityEngine;

/// <summary>
/// The start: does the host's part of a Unity player. It loads PersistentScene (or the scene named
/// as the first argument), then reads one action a line from standard input and prints what the
/// screen shows after it. End of input or Application.Quit ends it.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Session session = new Session(args.Length > 0 ? args[0] : "PersistentScene");
        Console.WriteLine(session.Screen());
        string line;
        while (!Host.quitRequested && (line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            Console.WriteLine(session.Do(line));
        }
        if (Host.quitRequested) Console.WriteLine("quit");
    }
}
