using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>The app started as the player starts it, in a fresh folder; runs player commands and returns what they print.</summary>
public sealed class App
{
    readonly StringWriter m_Out = new StringWriter();
    public Player Player { get; }
    public string PersistentPath { get; }

    public App(string persistentPath = null)
    {
        PersistentPath = persistentPath ?? Path.Combine(Path.GetTempPath(), "app-tests", Guid.NewGuid().ToString("N"));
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
}
