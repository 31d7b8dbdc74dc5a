// Stand-in of the host game's library: its screens and their elements, with only what the party mode calls.
// The renderer is not rebuilt: Draw() shows a screen as text, one line per visible element.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using VocaluxeLib.PartyModes;

namespace VocaluxeLib.Menu
{
    public abstract class CElement
    {
        public bool Visible = true;
        public SRectF MaxRect;
        public virtual SRectF Rect => MaxRect;

        internal CElement Copy() => (CElement)MemberwiseClone();
    }

    public class CStatic : CElement
    {
        public CTextureRef Texture;
        public EAspect Aspect;
    }

    public struct SFont
    {
        public float Height;
    }

    public class CText : CElement
    {
        public float X, Y, W, Z;
        public string Text = "";
        public SColorF Color;
        public SFont Font;
        public override SRectF Rect => new(X, Y, W, Font.Height, Z);
    }

    public class CButton : CElement
    {
        public bool Selected;
        public string Text = "";
    }

    /// <summary>A button whose value is chosen with Left and Right while it is selected.</summary>
    public class CSelectSlide : CButton
    {
        public readonly List<string> Values = new();
        public int Selection;

        public void AddValue(string value) => Values.Add(value);
    }

    public class CParticleEffect : CElement { }

    public abstract class CMenu
    {
        protected abstract int _ScreenVersion { get; }

        protected string[] _ThemeTexts = Array.Empty<string>();
        protected string[] _ThemeButtons = Array.Empty<string>();
        protected string[] _ThemeStatics = Array.Empty<string>();
        protected string[] _ThemeParticleEffects = Array.Empty<string>();
        protected string[] _ThemeSelectSlides = Array.Empty<string>();

        protected readonly Dictionary<string, CText> _Texts = new();
        protected readonly Dictionary<string, CButton> _Buttons = new();
        protected readonly Dictionary<string, CStatic> _Statics = new();
        protected readonly Dictionary<string, CParticleEffect> _ParticleEffects = new();
        protected readonly Dictionary<string, CSelectSlide> _SelectSlides = new();

        /// <summary>Every element in drawing order.</summary>
        private readonly List<CElement> _Elements = new();

        public virtual void Init() { }

        /// <summary>
        /// Reads the screen's theme file, xmlPath/ClassName.txt: "ScreenVersion N", then one element a line:
        /// Kind Name X Y W H Z Color(RRGGBB) FontHeight Visible(1/0) Text.
        /// </summary>
        public virtual void LoadTheme(string xmlPath)
        {
            // Reads a plain text file per screen here, where the host library reads the screen's
            // XML theme from this folder.
            var file = Path.Combine(xmlPath, GetType().Name + ".txt");
            var lines = File.ReadLines(file).Where(l => l.Trim() != "" && !l.StartsWith("#"))
                            .Select(l => l.Split(' ', 11, StringSplitOptions.RemoveEmptyEntries)).ToList();
            if (lines[0][0] != "ScreenVersion" || lines[0][1] != _ScreenVersion.ToString())
                throw new InvalidDataException($"{file}: {string.Join(" ", lines[0])}, but the screen is version {_ScreenVersion}");

            T Load<T>(Dictionary<string, T> dict, string name) where T : CElement, new()
            {
                var kind = typeof(T).Name.Substring(1);
                var c = lines.FirstOrDefault(l => l[0] == kind && l[1] == name) ?? throw new InvalidDataException($"{file} lacks the {kind} {name}");
                float F(int i) => float.Parse(c[i], CultureInfo.InvariantCulture);
                var text = c.Length > 10 ? c[10] : "";
                var e = new T { MaxRect = new SRectF(F(2), F(3), F(4), F(5), F(6)), Visible = c[9] == "1" };
                if (e is CText t)
                {
                    (t.X, t.Y, t.W, t.Z, t.Font.Height, t.Text) = (F(2), F(3), F(4), F(6), F(8), text);
                    var rgb = Convert.ToInt32(c[7], 16);
                    t.Color = new SColorF { R = (rgb >> 16) / 255f, G = (rgb >> 8 & 255) / 255f, B = (rgb & 255) / 255f, A = 1f };
                }
                if (e is CButton b)
                    b.Text = text;
                _Elements.Add(e);
                return dict[name] = e;
            }

            foreach (var name in _ThemeStatics)
                Load(_Statics, name);
            foreach (var name in _ThemeTexts)
                Load(_Texts, name);
            foreach (var name in _ThemeParticleEffects)
                Load(_ParticleEffects, name);
            foreach (var name in _ThemeButtons)
                Load(_Buttons, name);
            foreach (var name in _ThemeSelectSlides)
                Load(_SelectSlides, name);
        }

        public virtual void OnShow() { }

        public virtual bool UpdateGame() => true;

        /// <summary>Up and Left select the previous visible button, Down and Right the next; Left and Right change a selected slide.</summary>
        public virtual bool HandleInput(SKeyEvent keyEvent)
        {
            var buttons = _Elements.OfType<CButton>().Where(b => b.Visible).ToList();
            var current = buttons.FindIndex(b => b.Selected);
            if (current >= 0 && buttons[current] is CSelectSlide slide && keyEvent.Key is Keys.Left or Keys.Right)
                slide.Selection = Math.Clamp(slide.Selection + (keyEvent.Key == Keys.Left ? -1 : 1), 0, slide.Values.Count - 1);
            else if (buttons.Count > 0 && keyEvent.Key is Keys.Up or Keys.Down or Keys.Left or Keys.Right)
                _SelectElement(buttons[(current + (keyEvent.Key is Keys.Up or Keys.Left ? buttons.Count - 1 : 1)) % buttons.Count]);
            return true;
        }

        /// <summary>Selects the visible button under the pointer.</summary>
        public virtual bool HandleMouse(SMouseEvent mouseEvent)
        {
            var button = _Elements.OfType<CButton>().FirstOrDefault(b => b.Visible && b.Rect.Contains(mouseEvent.X, mouseEvent.Y));
            if (button != null)
                _SelectElement(button);
            return true;
        }

        public static CStatic GetNewStatic(CStatic template) => (CStatic)template.Copy();

        public static CText GetNewText(CText template) => (CText)template.Copy();

        protected void _AddStatic(CStatic element) => _Elements.Add(element);

        protected void _AddText(CText element) => _Elements.Add(element);

        protected void _SelectElement(CElement element)
        {
            foreach (var button in _Elements.OfType<CButton>())
                button.Selected = button == element;
        }

        protected bool _IsMouseOverCurSelection(SMouseEvent mouseEvent) =>
            _Elements.OfType<CButton>().Any(b => b.Selected && b.Visible && b.Rect.Contains(mouseEvent.X, mouseEvent.Y));

        /// <summary>The screen as text: one line per visible element, the selected button marked with '>'.</summary>
        public virtual string Draw()
        {
            var partyModeId = this is CMenuParty party ? party.PartyModeId : -1;
            string Tr(string text) => CBase.Language.Translate(text, partyModeId);
            var view = new StringBuilder();
            foreach (var e in _Elements.Where(e => e.Visible && e is not CText { Text: "" }))
            {
                view.Append(e switch
                {
                    CSelectSlide s => (s.Selected ? "> " : "  ") + Tr(s.Text) + ": < " + s.Values[s.Selection] + " >",
                    CButton b => (b.Selected ? "> [" : "  [") + Tr(b.Text) + "]",
                    CText t => "  " + Tr(t.Text),
                    CStatic s => "  static " + e.Rect.W.ToString("0") + "x" + e.Rect.H.ToString("0") + (s.Texture == null ? "" : " " + s.Texture.Name),
                    _ => "  particles"
                });
                view.AppendLine(FormattableString.Invariant($"  @{e.Rect.X:0},{e.Rect.Y:0}"));
            }
            return view.ToString();
        }
    }

    /// <summary>A screen of a party mode.</summary>
    public abstract class CMenuParty : CMenu
    {
        protected CPartyMode _PartyMode;

        public int PartyModeId => _PartyMode.ID;

        /// <summary>Called by the host before Init; registers the screen with the mode under its class name.</summary>
        public void SetPartyMode(CPartyMode partyMode)
        {
            _PartyMode = partyMode;
            partyMode.Screens[GetType().Name] = this;
        }

        /// <summary>The value brought into 0 to count - 1, counting round.</summary>
        protected static int _Wrap(int value, int count) => count == 0 ? 0 : (value % count + count) % count;

        public virtual void Next() => _PartyMode.Next();

        public virtual void Back() => _PartyMode.Back();
    }

    /// <summary>
    /// Player slots filled from the host's profiles: Up and Down choose a profile, Right puts it into the first
    /// free slot, Left takes it out, Enter goes on when every slot holds a profile, Back or Escape goes back.
    /// </summary>
    public abstract class CMenuPartyNameSelection : CMenuParty
    {
        protected int _NumPlayer;
        protected bool _Teams = true;
        protected bool _AllowChangePlayerNum = true;
        protected List<Guid>[] _TeamList = { new() };
        private int _Cursor;

        public void SetPartyModeData(int numPlayer) => _NumPlayer = numPlayer;

        public void SetPartyModeProfiles(List<Guid>[] teamProfiles) => _TeamList = teamProfiles.Select(t => new List<Guid>(t)).ToArray();

        public override bool HandleInput(SKeyEvent keyEvent)
        {
            var profiles = CBase.Profiles.All;
            var slots = _TeamList[0];
            var id = profiles.Count > 0 ? profiles[_Cursor].ID : Guid.Empty;
            switch (keyEvent.KeyPressed ? Keys.None : keyEvent.Key)
            {
                case Keys.Up:
                case Keys.Down:
                    _Cursor = _Wrap(_Cursor + (keyEvent.Key == Keys.Up ? -1 : 1), profiles.Count);
                    break;
                case Keys.Right:
                    if (slots.Count < _NumPlayer && profiles.Count > 0 && !slots.Contains(id))
                        slots.Add(id);
                    break;
                case Keys.Left:
                    slots.Remove(id);
                    break;
                case Keys.Enter:
                    if (slots.Count == _NumPlayer)
                        Next();
                    break;
                case Keys.Back:
                case Keys.Escape:
                    Back();
                    break;
            }
            return true;
        }

        public override string Draw()
        {
            var view = new StringBuilder(base.Draw());
            for (var i = 0; i < _NumPlayer; i++)
                view.AppendLine($"  Player {i + 1}: " + (i < _TeamList[0].Count ? CBase.Profiles.GetPlayerName(_TeamList[0][i], i) : "-"));
            for (var i = 0; i < CBase.Profiles.All.Count; i++)
                view.AppendLine((i == _Cursor ? "> " : "  ") + CBase.Profiles.All[i].PlayerName + (_TeamList[0].Contains(CBase.Profiles.All[i].ID) ? " (picked)" : ""));
            return view.ToString();
        }
    }

    /// <summary>
    /// Song options: Up and Down choose an option, Left and Right change its value, Enter goes on, Back or Escape goes back.
    /// </summary>
    public abstract class CMenuPartySongSelection : CMenuParty
    {
        public ESongSource Source { get; set; }
        public ESongSorting Sorting { get; set; }
        public int Category { get; set; }
        public int Playlist { get; set; }
        public EGameMode SongMode { get; set; }
        public int NumMedleySongs { get; set; }
        public EGameMode[] AllowedSongModes { get; set; }
        private int _Option;

        /// <summary>Every game mode is allowed here.</summary>
        protected virtual void _SetAllowedOptions() => AllowedSongModes = Enum.GetValues<EGameMode>();

        public override void OnShow()
        {
            base.OnShow();
            _SetAllowedOptions();
            if (!AllowedSongModes.Contains(SongMode))
                SongMode = AllowedSongModes[0];
        }

        public override bool HandleInput(SKeyEvent keyEvent)
        {
            var step = keyEvent.Key == Keys.Left ? -1 : 1;
            switch (keyEvent.KeyPressed ? Keys.None : keyEvent.Key)
            {
                case Keys.Up:
                case Keys.Down:
                    _Option = _Wrap(_Option + (keyEvent.Key == Keys.Up ? -1 : 1), 6);
                    break;
                case Keys.Left:
                case Keys.Right:
                    if (_Option == 0)
                        Source = (ESongSource)_Wrap((int)Source + step, 3);
                    else if (_Option == 1)
                        (Sorting, Category) = ((ESongSorting)_Wrap((int)Sorting + step, 3), 0);
                    else if (_Option == 2)
                        Category = _Wrap(Category + step, CBase.Songs.GetCategories(Sorting).Count);
                    else if (_Option == 3)
                        Playlist = _Wrap(Playlist + step, CBase.Songs.Playlists.Count);
                    else if (_Option == 4)
                        SongMode = AllowedSongModes[_Wrap(Array.IndexOf(AllowedSongModes, SongMode) + step, AllowedSongModes.Length)];
                    else
                        NumMedleySongs = Math.Clamp(NumMedleySongs + step, 2, 5);
                    break;
                case Keys.Enter:
                    Next();
                    break;
                case Keys.Back:
                case Keys.Escape:
                    Back();
                    break;
            }
            return true;
        }

        public override string Draw()
        {
            var categories = CBase.Songs.GetCategories(Sorting);
            var playlists = CBase.Songs.Playlists;
            string[] options =
            {
                "Source: " + Source, "Sorting: " + Sorting, "Category: " + (Category < categories.Count ? categories[Category].Name : "-"),
                "Playlist: " + (Playlist < playlists.Count ? playlists[Playlist].Name : "-"),
                "Mode: " + CBase.Language.Translate(SongMode.ToString(), PartyModeId), "Medley songs: " + NumMedleySongs
            };
            return base.Draw() + string.Concat(options.Select((o, i) => (i == _Option ? "> " : "  ") + o + Environment.NewLine));
        }
    }
}

namespace VocaluxeLib.PartyModes
{
    /// <summary>The party mode as the host knows it.</summary>
    public abstract class CPartyMode
    {
        public int ID;
        /// <summary>The mode's screens by class name, handed in by the host.</summary>
        public readonly Dictionary<string, VocaluxeLib.Menu.CMenuParty> Screens = new();

        public abstract VocaluxeLib.Menu.CMenuParty GetStartScreen();

        public abstract void Next();

        public abstract void Back();

        /// <summary>Called by the host once when the sing round that the mode started is over.</summary>
        public abstract void RoundFinished();
    }
}
