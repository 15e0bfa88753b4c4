using System;
using System.IO;
using StandIn.Server;
using UnityEngine;

/// <summary>
/// The app started as the player starts it, in a fresh folder (or the one given), with the stand-in server
/// in-process on a free port when asked; runs player commands and returns what they print.
/// </summary>
public sealed class App : IDisposable
{
    readonly StringWriter m_Out = new StringWriter();
    readonly bool m_OwnsServer;
    public Player Player { get; }
    public string PersistentPath { get; }
    public StandInServer Server { get; }

    public App(string persistentPath = null, StandInServer server = null, bool withServer = false)
    {
        PersistentPath = persistentPath ?? Path.Combine(Path.GetTempPath(), "app-tests", Guid.NewGuid().ToString("N"));
        m_OwnsServer = server == null && withServer;
        Server = server ?? (withServer ? StandInServer.Start() : null);
        if (Server != null) Server.Log = null;
        Environment.SetEnvironmentVariable("APP_SERVER_URI", Server?.Uri ?? "http://127.0.0.1:1");
        Debug.LogPath = Path.Combine(Path.GetTempPath(), "app-tests.log");
        Player = new Player(PersistentPath, m_Out);
    }

    /// <summary>Runs the commands (one a line) and returns what they printed.</summary>
    public string Run(string commands)
    {
        m_Out.GetStringBuilder().Clear();
        foreach (var line in commands.Split('\n')) Player.Execute(line);
        return m_Out.ToString();
    }

    public string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

    public void Dispose()
    {
        if (m_OwnsServer) Server.Dispose();
    }
}
