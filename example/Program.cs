// Plays the host game's part: loads the host's data and the party mode, then drives its screens from typed commands.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using VocaluxeLib;
using VocaluxeLib.Menu;
using VocaluxeLib.PartyModes;

public static class Program
{
    /// <summary>
    /// Printed for any line that matches no command. The sing command works only while the host's
    /// sing screen is shown.
    /// </summary>
    private const string _Help = "Commands: Enter, Escape, Back, Up, Down, Left, Right; click left|right X Y; wait MS; sing POINTS1 POINTS2 (on the sing screen)";

    /// <summary>
    /// Creates the party mode and its screens by their class names from the mode's assembly, and shows its first screen.
    /// </summary>
    public static CPartyMode Start(string dataFolder)
    {
        // Profiles, songs and playlists are loaded before the mode and its screens exist, because
        // they read them from CBase later on.
        CBase.Load(dataFolder);
        var assembly = Assembly.Load("Tournament");
        // Abstract types are left out, so the shared screen base class is never created below.
        var types = assembly.GetTypes().Where(t => !t.IsAbstract).ToList();
        // First throws when the assembly holds no concrete subclass of the party mode.
        var partyMode = (CPartyMode)Activator.CreateInstance(types.First(t => t.IsSubclassOf(typeof(CPartyMode))));
        var folder = Path.GetDirectoryName(assembly.Location);
        // The texts are stored under the mode's ID, the key that Draw and _Show later pass to
        // Translate.
        CBase.Language.LoadPartyLanguage(partyMode.ID, Path.Combine(folder, "Languages", "English.txt"));
        // Per screen, SetPartyMode must come before Init, because the tournament base casts the
        // mode in Init. Init must come before LoadTheme, because Init names the elements that
        // LoadTheme reads.
        foreach (var type in types.Where(t => t.IsSubclassOf(typeof(CMenuParty))))
        {
            var screen = (CMenuParty)assembly.CreateInstance(type.FullName);
            screen.SetPartyMode(partyMode);
            screen.Init();
            screen.LoadTheme(Path.Combine(folder, "Themes"));
        }
        // The CMenu overload of FadeTo also calls the start screen's OnShow.
        CBase.Graphics.FadeTo(partyMode.GetStartScreen());
        return partyMode;
    }

    public static void Main(string[] args)
    {
        // A first argument, if given, names the data folder.
        var partyMode = Start(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "SampleData"));
        _Show(partyMode);
        string line;
        // Runs until the mode goes back to the host's party screen or input ends.
        while (!(CBase.Graphics.Shown is EScreen.Party) && (line = Console.ReadLine()) != null)
        {
            // Extra spaces are dropped, so "click  left 10 20" still gives four tokens.
            var c = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // This is null while a host screen is shown, so only the sing command can match there.
            var screen = CBase.Graphics.Shown as CMenu;
            // TryParse also accepts numbers such as "9". IsDefined rejects values outside Keys,
            // and None is no key. KeyPressed stays false, so screens treat the event as a key and
            // not as a typed character.
            if (screen != null && c.Length == 1 && Enum.TryParse(c[0], true, out Keys key) && Enum.IsDefined(key) && key != Keys.None)
                screen.HandleInput(new SKeyEvent { Key = key });
            else if (screen != null && c.Length == 4 && c[0] == "click" && c[1] is "left" or "right" && int.TryParse(c[2], out var x) && int.TryParse(c[3], out var y))
                screen.HandleMouse(new SMouseEvent { X = x, Y = y, LB = c[1] == "left", RB = c[1] == "right" });
            else if (screen != null && c.Length == 2 && c[0] == "wait" && int.TryParse(c[1], out var ms))
            {
                // The shown screen runs every frame, about 60 a second.
                var clock = Stopwatch.StartNew();
                // "wait 100" gives about six UpdateGame calls. Zero or a negative time gives none.
                while (clock.ElapsedMilliseconds < ms)
                {
                    screen.UpdateGame();
                    Thread.Sleep(16);
                }
            }
            else if (CBase.Graphics.Shown is EScreen.Sing && c.Length == 3 && c[0] == "sing" && int.TryParse(c[1], out var p1) && int.TryParse(c[2], out var p2))
            {
                // The sing screen is only reached from the mode's match start, which sets exactly
                // two players, so indices 0 and 1 exist.
                CBase.Game.Players[0].Points = p1;
                CBase.Game.Players[1].Points = p2;
                // The mode reads these points, decides the match or marks a rematch on a tie, and
                // shows its main screen.
                partyMode.RoundFinished();
            }
            else
            {
                Console.WriteLine(_Help);
                // Skips the redraw, so only the help is printed.
                continue;
            }
            _Show(partyMode);
        }
    }

    private static void _Show(CPartyMode partyMode)
    {
        // Mode screens draw themselves. The sing screen lists its players, translated game mode
        // and songs. Any other host screen prints its enum name.
        Console.WriteLine(CBase.Graphics.Shown switch
        {
            CMenu screen => "== " + screen.GetType().Name + Environment.NewLine + screen.Draw(),
            EScreen.Sing => "== Sing: " + string.Join(" and ", CBase.Game.Players.Select((p, i) => CBase.Profiles.GetPlayerName(p.ProfileID, i))) + " sing " +
                            CBase.Language.Translate(CBase.Game.GameMode.ToString(), partyMode.ID) + ": " +
                            string.Join(", ", CBase.Game.Songs.Select(s => s.Artist + " - " + s.Title)) + Environment.NewLine + "  type: sing POINTS1 POINTS2",
            var shown => "== " + shown
        });
    }
}
