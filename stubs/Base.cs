// Stand-in of the host game's library: its services, data and input types, with only what the party mode calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VocaluxeLib.Menu;
using VocaluxeLib.Songs;

namespace VocaluxeLib
{
    public enum EGameMode { TR_GAMEMODE_NORMAL, TR_GAMEMODE_DUET, TR_GAMEMODE_MEDLEY, TR_GAMEMODE_SHORTSONG }
    public enum EScreen { Party, Sing }
    public enum ESongSource { AllSongs, Category, Playlist }
    public enum ESongSorting { Artist, Genre, Year }
    public enum EAspect { Crop, LetterBox, Stretch }
    public enum Keys { None, Back, Escape, Enter, Up, Down, Left, Right }

    public struct SKeyEvent
    {
        public Keys Key;
        /// <summary>True only for a typed character.</summary>
        public bool KeyPressed;
    }

    public struct SMouseEvent
    {
        public int X, Y;
        public bool LB, RB;
    }

    public struct SRectF
    {
        public float X, Y, W, H, Z;

        public SRectF(float x, float y, float w, float h, float z) => (X, Y, W, H, Z) = (x, y, w, h, z);

        public bool Contains(float x, float y) => x >= X && x < X + W && y >= Y && y < Y + H;
    }

    public struct SColorF
    {
        public float R, G, B, A;
    }

    public class CTextureRef
    {
        public string Name;
    }

    public class CProfile
    {
        public Guid ID;
        public string PlayerName;
        public CTextureRef Avatar;
    }

    public class CProfiles
    {
        public readonly List<CProfile> All = new();

        public string GetPlayerName(Guid id, int playerNum) => All.FirstOrDefault(p => p.ID == id)?.PlayerName ?? "Player " + (playerNum + 1);

        public CTextureRef GetAvatar(Guid id) => All.FirstOrDefault(p => p.ID == id)?.Avatar;
    }

    public class CGraphics
    {
        /// <summary>The shown screen: one of the host's (EScreen) or one of the mode's (CMenu).</summary>
        public object Shown;

        public void FadeTo(EScreen screen) => Shown = screen;

        public void FadeTo(CMenu screen)
        {
            Shown = screen;
            screen.OnShow();
        }
    }

    public class CSettings
    {
        public int GetRenderW() => 1920;
    }

    public class CLanguage
    {
        private readonly Dictionary<int, Dictionary<string, string>> _PartyTexts = new();

        /// <summary>Reads a party mode's language file: one KEY=Text a line.</summary>
        public void LoadPartyLanguage(int partyModeId, string file) =>
            _PartyTexts[partyModeId] = File.ReadLines(file).Where(l => l.Contains('=')).Select(l => l.Split('=', 2)).ToDictionary(kv => kv[0].Trim(), kv => kv[1].Trim());

        public string Translate(string key, int partyModeId) =>
            _PartyTexts.TryGetValue(partyModeId, out var texts) && texts.TryGetValue(key, out var text) ? text : key;
    }

    public class CSongs
    {
        public readonly List<CSong> All = new();
        public readonly List<CPlaylist> Playlists = new();

        /// <summary>The songs grouped by the field of the sorting, in name order.</summary>
        public List<CCategory> GetCategories(ESongSorting sorting) =>
            All.GroupBy(s => sorting switch { ESongSorting.Artist => s.Artist, ESongSorting.Genre => s.Genre, _ => s.Year })
               .OrderBy(g => g.Key).Select(g => new CCategory { Name = g.Key, Songs = g.ToList() }).ToList();
    }

    public class CPlayer
    {
        public Guid ProfileID;
        public int Points;
    }

    /// <summary>The sing round that the party mode hands the host.</summary>
    public class CGame
    {
        public CPlayer[] Players = Array.Empty<CPlayer>();
        public List<CSong> Songs = new();
        public EGameMode GameMode;
    }

    public static class CBase
    {
        public static CProfiles Profiles = new();
        public static CGraphics Graphics = new();
        public static CSettings Settings = new();
        public static CLanguage Language = new();
        public static CSongs Songs = new();
        public static CGame Game = new();

        /// <summary>
        /// Loads the host's data from a folder: profiles.txt (a name a line), songs.txt
        /// (Artist;Title;Genre;Year;flags, the flags "duet" and "medley") and playlists.txt (Name;Title;Title...).
        /// </summary>
        public static void Load(string folder)
        {
            IEnumerable<string[]> Read(string file) =>
                File.ReadLines(Path.Combine(folder, file)).Where(l => l.Trim() != "").Select(l => l.Split(';').Select(c => c.Trim()).ToArray());

            Profiles = new();
            Songs = new();
            foreach (var c in Read("profiles.txt"))
                Profiles.All.Add(new CProfile { ID = Guid.NewGuid(), PlayerName = c[0], Avatar = new CTextureRef { Name = "avatar of " + c[0] } });
            foreach (var c in Read("songs.txt"))
                Songs.All.Add(new CSong { ID = Songs.All.Count, Artist = c[0], Title = c[1], Genre = c[2], Year = c[3], IsDuet = c[4].Contains("duet"), HasMedley = c[4].Contains("medley") });
            foreach (var c in Read("playlists.txt"))
                Songs.Playlists.Add(new CPlaylist { ID = Songs.Playlists.Count, Name = c[0], Songs = c.Skip(1).Select(t => Songs.All.First(s => s.Title == t)).ToList() });
        }
    }
}

namespace VocaluxeLib.Songs
{
    public class CSong
    {
        public int ID;
        public string Artist, Title, Genre, Year;
        public bool IsDuet, HasMedley;
    }

    public class CPlaylist
    {
        public int ID;
        public string Name;
        public List<CSong> Songs;
    }

    public class CCategory
    {
        public string Name;
        public List<CSong> Songs;
    }
}
