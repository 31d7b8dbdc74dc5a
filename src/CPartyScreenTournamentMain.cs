/*
 * Shows the tournament bracket between matches and leads on to the next round, back to setup, or
 * out of the party. LoadTheme builds fixed pools of match boxes, connector lines and round labels
 * from theme templates. Each OnShow lays them out from GameData.Rounds in mirrored columns, with
 * the first round split over both outer edges and the final in the middle. When a match has just
 * been decided, UpdateGame flies the winner's row into its slot in the next match and then redraws
 * the bracket. After the final, the champion name pops in and keeps pulsing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using VocaluxeLib;
using VocaluxeLib.Menu;
using VocaluxeLib.Songs;

namespace VocaluxeLib.PartyModes.Tournament
{
    public class CPartyScreenTournamentMain : CPartyScreenTournament
    {
        private const string _TextPopupReallyExit = "TextPopupReallyExit";
        private const string _TextRoundLabel = "TextRoundLabel";

        private const string _TextMatchName = "TextMatchName";
        private const string _TextMatchNameWinner = "TextMatchNameWinner";
        private const string _TextMatchNameLoser = "TextMatchNameLoser";
        private const string _TextMatchScore = "TextMatchScore";

        private const string _TextChampionLabel = "TextChampionLabel";
        private const string _TextChampion = "TextChampion";

        private const string _TextNextMatch = "TextNextMatch";
        private const string _TextRematch = "TextRematch";

        private const string _ButtonNextRound = "ButtonNextRound";
        private const string _ButtonBack = "ButtonBack";
        private const string _ButtonExit = "ButtonExit";
        private const string _ButtonPopupYes = "ButtonPopupYes";
        private const string _ButtonPopupNo = "ButtonPopupNo";

        private const string _StaticPopupBG = "StaticPopupBG";
        private const string _StaticMatchBox = "StaticMatchBox";
        private const string _StaticMatchActive = "StaticMatchActive";
        private const string _StaticMatchAvatar = "StaticMatchAvatar";
        private const string _StaticBracketLine = "StaticBracketLine";

        private const string _ParticleEffectChampion = "ParticleEffectChampion";

        private const int _MaxMatches = 15; // 8 + 4 + 2 + 1
        /// <summary>
        /// Seven columns is 2 · 4 - 1: a four-round bracket, matching _MaxMatches, mirrored around
        /// one shared final column. Round labels past the current column count are hidden.
        /// </summary>
        private const int _MaxColumns = 7;
        /// <summary>
        /// _AddLine silently drops requests past this pool. A four-round bracket needs 26 lines: 8
        /// + 4·2 for round 0, 4 + 2·2 for round 1, and 2 into the final.
        /// </summary>
        private const int _MaxLines = 32;

        private const float _Margin = 40f;
        /// <summary>
        /// Vertical bracket area, 620 pixels from y 210 to 830, over which each column spreads its
        /// boxes.
        /// </summary>
        private const float _AreaTop = 210f;
        private const float _AreaBottom = 830f;
        private const float _MaxBoxW = 380f;
        private const float _ColumnGap = 24f;
        private const float _ScoreW = 70f;
        private const float _RowH = 46f;
        private const float _BoxPadding = 4f;
        private const float _ActiveBorder = 4f;
        private const float _LineThickness = 3f;

        /// <summary>
        /// Milliseconds, compared with _AnimTimer: the flight starts 600 ms after the timer
        /// restarts and lasts 900 ms, and the champion pop lasts 700 ms.
        /// </summary>
        private const float _AdvanceDelay = 600f;
        private const float _AdvanceDuration = 900f;
        private const float _ChampionPopDuration = 700f;
        /// <summary>
        /// Base Z for the flying row; border, box, avatar and name sit at offsets 0, -0.05, -0.1
        /// and -0.15 from it, so they keep a fixed stacking order.
        /// </summary>
        private const float _FlyZ = -0.5f;

        private bool _ExitPopupVisible;

        /// <summary>
        /// Pooled elements reused by every layout; _NumLinesUsed counts how many of _Lines the
        /// current layout has claimed.
        /// </summary>
        private List<CMatchBox> _MatchBoxes;
        private List<CText> _RoundLabels;
        private List<CStatic> _Lines;
        private int _NumLinesUsed;

        /// <summary>
        /// Set in OnShow from the just-decided match: _AdvanceTarget is the next-round match it
        /// feeds (null for the final), and _AdvanceSlot is the row there, Index % 2.
        /// </summary>
        private CTournamentMatch _AdvanceMatch;
        private CTournamentMatch _AdvanceTarget;
        private int _AdvanceSlot;
        private readonly Stopwatch _AnimTimer = new();
        /// <summary>
        /// _ChampionShown turns on the champion text and its animation. _ChampionHeight is the
        /// theme font height, kept so each frame scales from it instead of compounding.
        /// </summary>
        private bool _ChampionShown;
        private float _ChampionHeight;

        /// <summary>
        /// Copies of the match templates that draw one player row in flight between two matches;
        /// hidden except while _UpdateAdvance runs.
        /// </summary>
        private CStatic _FlyBorder;
        private CStatic _FlyBox;
        private CStatic _FlyAvatar;
        private CText _FlyName;

        protected override int _ScreenVersion => 1;

        public override void Init()
        {
            base.Init();

            _ThemeTexts = new[]
            {
                _TextPopupReallyExit, _TextRoundLabel,
                _TextMatchName, _TextMatchNameWinner, _TextMatchNameLoser, _TextMatchScore,
                _TextChampionLabel, _TextChampion,
                _TextNextMatch, _TextRematch
            };

            _ThemeButtons = new[] { _ButtonNextRound, _ButtonBack, _ButtonExit, _ButtonPopupYes, _ButtonPopupNo };
            _ThemeStatics = new[] { _StaticPopupBG, _StaticMatchBox, _StaticMatchActive, _StaticMatchAvatar, _StaticBracketLine };
            _ThemeParticleEffects = new[] { _ParticleEffectChampion };
        }

        public override void LoadTheme(string xmlPath)
        {
            base.LoadTheme(xmlPath);

            _Lines = new();
            for (var i = 0; i < _MaxLines; i++)
            {
                // Every pooled element is a copy of a theme template registered with _AddStatic or
                // _AddText; the templates themselves are hidden further down.
                var line = CMenu.GetNewStatic(_Statics[_StaticBracketLine]);
                _AddStatic(line);

                _Lines.Add(line);
            }

            _MatchBoxes = new();
            for (var i = 0; i < _MaxMatches; i++)
            {
                // Each box owns an active border, a background and two rows of avatar, name and
                // score, one row per slot.
                var matchBox = new CMatchBox
                {
                    Active = CMenu.GetNewStatic(_Statics[_StaticMatchActive]),
                    Box = CMenu.GetNewStatic(_Statics[_StaticMatchBox]),
                    Avatars = new CStatic[2],
                    Names = new CText[2],
                    Scores = new CText[2]
                };
                _AddStatic(matchBox.Active);
                _AddStatic(matchBox.Box);

                for (var p = 0; p < 2; p++)
                {
                    matchBox.Avatars[p] = CMenu.GetNewStatic(_Statics[_StaticMatchAvatar]);
                    matchBox.Avatars[p].Aspect = EAspect.LetterBox;
                    _AddStatic(matchBox.Avatars[p]);

                    matchBox.Names[p] = CMenu.GetNewText(_Texts[_TextMatchName]);
                    _AddText(matchBox.Names[p]);

                    matchBox.Scores[p] = CMenu.GetNewText(_Texts[_TextMatchScore]);
                    _AddText(matchBox.Scores[p]);
                }

                _MatchBoxes.Add(matchBox);
            }

            _RoundLabels = new();
            for (var i = 0; i < _MaxColumns; i++)
            {
                var label = CMenu.GetNewText(_Texts[_TextRoundLabel]);
                _AddText(label);

                _RoundLabels.Add(label);
            }

            // The templates only serve as prototypes for the copies above, so they are kept off
            // screen.
            _Statics[_StaticMatchBox].Visible = false;
            _Statics[_StaticMatchActive].Visible = false;
            _Statics[_StaticMatchAvatar].Visible = false;
            _Statics[_StaticBracketLine].Visible = false;

            _Texts[_TextRoundLabel].Visible = false;
            _Texts[_TextMatchName].Visible = false;
            _Texts[_TextMatchNameWinner].Visible = false;
            _Texts[_TextMatchNameLoser].Visible = false;
            _Texts[_TextMatchScore].Visible = false;

            // The flying row is built from the same templates; its name uses the winner template,
            // so it looks like a decided result.
            _FlyBorder = CMenu.GetNewStatic(_Statics[_StaticMatchActive]);
            _FlyBox = CMenu.GetNewStatic(_Statics[_StaticMatchBox]);
            _FlyAvatar = CMenu.GetNewStatic(_Statics[_StaticMatchAvatar]);
            _FlyAvatar.Aspect = EAspect.LetterBox;
            _FlyName = CMenu.GetNewText(_Texts[_TextMatchNameWinner]);
            _FlyName.Z = _FlyZ - 0.15f;

            _AddStatic(_FlyBorder);
            _AddStatic(_FlyBox);
            _AddStatic(_FlyAvatar);
            _AddText(_FlyName);
            _SetFlyVisible(false);

            // Captured once here, because _UpdateChampion overwrites the font height on every
            // frame.
            _ChampionHeight = _Texts[_TextChampion].Font.Height;
        }

        public override bool HandleInput(SKeyEvent keyEvent)
        {
            // Back and Escape go to _OnBack and Enter goes to _OnSelect, only for events whose
            // KeyPressed is false; true is returned for every event.
            base.HandleInput(keyEvent);

            if (!keyEvent.KeyPressed)
            {
                switch (keyEvent.Key)
                {
                    case Keys.Back:
                    case Keys.Escape:
                        _OnBack();
                        break;
                    case Keys.Enter:
                        _OnSelect();
                        break;
                }
            }

            return true;
        }

        public override bool HandleMouse(SMouseEvent mouseEvent)
        {
            base.HandleMouse(mouseEvent);

            // A left click acts only over the selected element, while a right click goes back from
            // anywhere.
            if (mouseEvent.LB && _IsMouseOverCurSelection(mouseEvent))
                _OnSelect();

            if (mouseEvent.RB)
                _OnBack();

            return true;
        }

        public override void OnShow()
        {
            base.OnShow();

            // The decided match is taken and cleared in GameData, so showing the screen again does
            // not replay the flight. Its winner moves to match Index / 2 of the next round, row
            // Index % 2; for example, round 0 match 5 lands in round 1 match 2, lower row. A
            // decided final has no next round, so its target stays null.
            _AdvanceMatch = _PartyMode.GameData.LastDecidedMatch;
            _PartyMode.GameData.LastDecidedMatch = null;
            _AdvanceTarget = null;
            if (_AdvanceMatch != null && _AdvanceMatch.Round + 1 < _PartyMode.NumRounds)
            {
                _AdvanceTarget = _PartyMode.GameData.Rounds[_AdvanceMatch.Round + 1][_AdvanceMatch.Index / 2];
                _AdvanceSlot = _AdvanceMatch.Index % 2;
            }

            // If the final was just decided, the champion waits until _UpdateAdvance has passed
            // its delay; any other finished tournament shows the champion at once.
            _ChampionShown = _PartyMode.IsFinished && _AdvanceMatch == null;

            // Restarted so that both the advance delay and the champion pop are measured from this
            // show.
            _AnimTimer.Reset();
            _AnimTimer.Start();
            _SetFlyVisible(false);

            // Layout runs after the advance fields are set, because _UpdateMatchBox blanks the
            // target row while the flight is pending.
            _UpdateBracket();
            _UpdateInfo();

            // Before any match is played, Back returns to setup; afterwards Exit replaces it. Next
            // round is hidden once the tournament is finished, and the default selection follows
            // that choice.
            var showExit = _PartyMode.GameData.NumMatchesPlayed > 0;
            _Buttons[_ButtonBack].Visible = !showExit;
            _Buttons[_ButtonExit].Visible = showExit;
            _Buttons[_ButtonNextRound].Visible = !_PartyMode.IsFinished;

            _ShowPopup(false);

            _SelectElement(_PartyMode.IsFinished ? _Buttons[_ButtonExit] : _Buttons[_ButtonNextRound]);
        }

        public override bool UpdateGame()
        {
            if (_AdvanceMatch != null)
                _UpdateAdvance();

            if (_ChampionShown)
                _UpdateChampion();

            return true;
        }

        /// <summary>
        /// Cubic ease-in-out: 4t³ for the first half and mirrored after it, giving 0.5 at t = 0.5.
        /// Ease-out-back gives 0 at t = 0 and 1 at t = 1 but rises above 1 in between (about 1.046
        /// at t = 0.8), which makes the champion pop.
        /// </summary>
        private static float _EaseInOut(float t) => t < 0.5f ? 4f * t * t * t : 1f - (float)Math.Pow(-2f * t + 2f, 3) / 2f;
        private static float _EaseOutBack(float t) => 1f + 2.70158f * (float)Math.Pow(t - 1f, 3) + 1.70158f * (float)Math.Pow(t - 1f, 2);

        private void _SetFlyVisible(bool visible)
        {
            _FlyBorder.Visible = visible;
            _FlyBox.Visible = visible;
            _FlyAvatar.Visible = visible;
            _FlyName.Visible = visible;
        }

        // screen rect of a single player row inside a match box
        private SRectF _GetRowRect(int round, int index, int slot)
        {
            // Slot 0 is the upper row and slot 1 sits one _RowH lower, both inset by _BoxPadding
            // from the box top; Z is 0 because callers set their own.
            var boxRect = _GetBoxRect(round, index);
            return new SRectF(boxRect.X, boxRect.Y + _BoxPadding + slot * _RowH, boxRect.W, _RowH, 0f);
        }

        private void _UpdateAdvance()
        {
            // Nothing moves during the first _AdvanceDelay ms.
            var elapsed = _AnimTimer.ElapsedMilliseconds - _AdvanceDelay;
            if (elapsed < 0)
                return;

            // A decided final has nowhere to fly. After the delay it hands over to the champion
            // animation, restarting the timer so the pop starts from zero, and _UpdateInfo reveals
            // the champion.
            if (_AdvanceTarget == null)
            {
                _AdvanceMatch = null;
                _ChampionShown = true;
                _AnimTimer.Reset();
                _AnimTimer.Start();
                _UpdateInfo();
                return;
            }

            // t runs from 0 to 1 over _AdvanceDuration. At the end the flight is cleared and the
            // bracket is redrawn, and the target row now shows the winner because it no longer
            // equals _AdvanceTarget.
            var t = Math.Min(1f, elapsed / _AdvanceDuration);
            if (t >= 1f)
            {
                _AdvanceMatch = null;
                _AdvanceTarget = null;
                _SetFlyVisible(false);
                _UpdateBracket();
                return;
            }

            // Start is the winner's row in the decided match and end is the target row; X, Y and
            // width are interpolated by eased progress p. For example, at t = 0.25, p = 4 · 0.25³
            // = 0.0625, so only 6.25% of the way is covered.
            var start = _GetRowRect(_AdvanceMatch.Round, _AdvanceMatch.Index, _AdvanceMatch.Winner);
            var end = _GetRowRect(_AdvanceTarget.Round, _AdvanceTarget.Index, _AdvanceSlot);
            var p = _EaseInOut(t);

            var row = new SRectF(start.X + (end.X - start.X) * p, start.Y + (end.Y - start.Y) * p, start.W + (end.W - start.W) * p, _RowH, 0f);

            const float nameStart = 38f; // padding + avatar + gap

            _FlyBox.MaxRect = new SRectF(row.X, row.Y, row.W, row.H, _FlyZ - 0.05f);
            _FlyBorder.MaxRect = new SRectF(row.X - _ActiveBorder, row.Y - _ActiveBorder, row.W + 2f * _ActiveBorder, row.H + 2f * _ActiveBorder, _FlyZ);
            _FlyAvatar.MaxRect = new SRectF(row.X + 8f, row.Y + 4f, nameStart, nameStart, _FlyZ - 0.1f);
            // Avatar and name are reassigned on every frame from the winner's profile.
            _FlyAvatar.Texture = CBase.Profiles.GetAvatar(_PartyMode.GameData.ProfileIds[_AdvanceMatch.WinnerPlayer]);
            _FlyName.Text = _GetName(_AdvanceMatch.WinnerPlayer);
            // Same offsets as the rows in _UpdateMatchBox, so the flying row lines up with the row
            // it lands on; no score width is reserved.
            _FlyName.X = row.X + 16f + nameStart;
            _FlyName.Y = row.Y + (_RowH - _FlyName.Rect.H) / 2f;
            _FlyName.W = row.W - nameStart - _ColumnGap;

            _SetFlyVisible(true);
        }

        private void _UpdateChampion()
        {
            // Time since the timer was last restarted, either by OnShow or by the hand-over from a
            // decided final.
            var elapsed = _AnimTimer.ElapsedMilliseconds;

            float scale;
            // For the first 700 ms the size grows from 0.3 to 1 of the base height with a slight
            // overshoot. After that it pulses ±3% around 1 at 1.4π rad/s, a period of about 1.43
            // s.
            if (elapsed < _ChampionPopDuration)
            {
                scale = 0.3f + 0.7f * _EaseOutBack(elapsed / _ChampionPopDuration);
            }
            else
            {
                scale = 1f + 0.03f * (float)Math.Sin((elapsed - _ChampionPopDuration) / 1000.0 * Math.PI * 1.4);
            }

            _Texts[_TextChampion].Font.Height = _ChampionHeight * scale;
        }

        private void _OnBack()
        {
            // Checked in order: an open popup is closed first; before any match, back leaves to
            // setup; a finished tournament exits without asking; otherwise confirmation is
            // required.
            if (_ExitPopupVisible)
                _ShowPopup(false);
            else if (_PartyMode.GameData.NumMatchesPlayed == 0)
                _PartyMode.Back();
            else if (_PartyMode.IsFinished) // so you don't accidentally exit
                _EndParty();
            else
                _ShowPopup(true);
        }

        private void _OnSelect()
        {
            // While the popup is open only its buttons act, and the early return keeps the bracket
            // buttons underneath from firing too.
            if (_ExitPopupVisible)
            {
                if (_Buttons[_ButtonPopupYes].Selected)
                    _EndParty();

                if (_Buttons[_ButtonPopupNo].Selected)
                    _ShowPopup(false);

                return;
            }

            // Each action requires its button to be both selected and visible.
            if (_Buttons[_ButtonNextRound].Selected && _Buttons[_ButtonNextRound].Visible)
                _PartyMode.Next();

            if (_Buttons[_ButtonBack].Selected && _Buttons[_ButtonBack].Visible)
                _PartyMode.Back();

            // Exit leaves at once when the tournament is finished and asks for confirmation
            // otherwise.
            if (_Buttons[_ButtonExit].Selected && _Buttons[_ButtonExit].Visible)
            {
                if (_PartyMode.IsFinished)
                    _EndParty();
                else
                    _ShowPopup(true);
            }
        }

        private void _EndParty() =>
            // We don't use the back functionality here because we need to return to the main screen, which is not within the party mode
            CBase.Graphics.FadeTo(EScreen.Party);

        private void _ShowPopup(bool visible)
        {
            _ExitPopupVisible = visible;
            _Statics[_StaticPopupBG].Visible = _ExitPopupVisible;
            _Texts[_TextPopupReallyExit].Visible = _ExitPopupVisible;
            _Buttons[_ButtonPopupYes].Visible = _ExitPopupVisible;
            _Buttons[_ButtonPopupNo].Visible = _ExitPopupVisible;

            // Opening preselects No, so an Enter right after opening just closes the popup again.
            if (_ExitPopupVisible)
                _SelectElement(_Buttons[_ButtonPopupNo]);
        }

        private string _GetName(int player) => CBase.Profiles.GetPlayerName(_PartyMode.GameData.ProfileIds[player], 0);

        private string _GetRoundName(int round)
        {
            // Counts the rounds left after this one. With 4 rounds, round 0 gives 3 and falls to
            // the eighth-final key, and round 3 gives 0 for the final. TR_ keys are returned.
            var roundsBeforeFinal = _PartyMode.NumRounds - 1 - round;
            return roundsBeforeFinal switch
            {
                0 => "TR_SCREENMAIN_ROUND_FINAL",
                1 => "TR_SCREENMAIN_ROUND_SEMIFINAL",
                2 => "TR_SCREENMAIN_ROUND_QUARTERFINAL",
                _ => "TR_SCREENMAIN_ROUND_EIGHTHFINAL"
            };
        }

        // mirrored: the bracket opens flat on the left/right side and converges in the middle
        private int _GetColumn(int round, int index)
        {
            // The final always gets the middle column, equal to its round number. Earlier rounds
            // put the first half of their matches in column round and the second half in the
            // mirrored column 2·NumRounds - 2 - round; with 4 rounds, round 0 match 5 goes to
            // column 6 and round 2 match 1 goes to column 4.
            var numRounds = _PartyMode.NumRounds;
            if (round == numRounds - 1)
                return round;

            var numMatches = _PartyMode.GameData.Rounds[round].Length;
            return index < numMatches / 2 ? round : 2 * numRounds - 2 - round;
        }

        private float _GetColumnWidth()
        {
            // One column per left round, one per right round, and one shared final: 2·NumRounds -
            // 1. With a render width of 1280 and 4 rounds, that is (1280 - 80) / 7 ≈ 171.4, so
            // boxes are 147.4 wide: the column minus the gap, capped at _MaxBoxW.
            var numColumns = 2 * _PartyMode.NumRounds - 1;
            return (CBase.Settings.GetRenderW() - 2 * _Margin) / numColumns;
        }

        private float _GetBoxWidth() => Math.Min(_GetColumnWidth() - _ColumnGap, _MaxBoxW);

        /// <summary>
        /// Two rows plus padding: 2·46 + 2·4 = 100.
        /// </summary>
        private float _GetBoxHeight() => 2 * _RowH + 2 * _BoxPadding;

        // left column starts at Y = 210.
        private SRectF _GetBoxRect(int round, int index)
        {
            // x centres the box in its column, and y is the box centre until the final
            // subtraction. A column holds half of the round's matches, placed at (k + 0.5) / n of
            // the 620-pixel area. For example, round 0 with 8 matches has 4 boxes per column, so
            // match 5 is box 1 and centres at 210 + 620·1.5/4 = 442.5, while the final centres at
            // 520.
            const float areaHeight = _AreaBottom - _AreaTop;

            var columnWidth = _GetColumnWidth();
            var boxWidth = _GetBoxWidth();
            var boxHeight = _GetBoxHeight();
            var x = _Margin + _GetColumn(round, index) * columnWidth + (columnWidth - boxWidth) / 2f;

            float y;
            if (round == _PartyMode.NumRounds - 1)
                y = _AreaTop + areaHeight / 2f; // finals are centered
            else
            {
                // matchboxes of a column get spread evenly within the area
                var numBoxes = _PartyMode.GameData.Rounds[round].Length / 2;
                var boxInColumn = index % numBoxes;
                y = _AreaTop + areaHeight * (boxInColumn + 0.5f) / numBoxes;
            }

            return new SRectF(x, y - boxHeight / 2f, boxWidth, boxHeight, _Statics[_StaticMatchBox].Rect.Z);
        }

        private void _UpdateBracket()
        {
            // Pooled boxes are handed out in round order, one per match, and lines are recounted
            // from zero. Every match except the final adds its connector.
            var highlight = _PartyMode.CurrentMatch;
            var usedMatchBoxes = 0;
            _NumLinesUsed = 0;

            foreach (var round in _PartyMode.GameData.Rounds)
            {
                foreach (var match in round)
                {
                    _UpdateMatchBox(_MatchBoxes[usedMatchBoxes], match, match == highlight);
                    usedMatchBoxes++;

                    if (match.Round < _PartyMode.NumRounds - 1)
                        _AddConnector(match);
                }
            }

            // Leftovers from a larger bracket are hidden.
            for (var i = usedMatchBoxes; i < _MatchBoxes.Count; i++)
                _SetMatchBoxVisible(_MatchBoxes[i], false);

            for (var i = _NumLinesUsed; i < _Lines.Count; i++)
                _Lines[i].Visible = false;

            var numColumns = 2 * _PartyMode.NumRounds - 1;
            var columnWidth = _GetColumnWidth();
            for (var i = 0; i < _RoundLabels.Count; i++)
            {
                _RoundLabels[i].Visible = i < numColumns;
                if (i >= numColumns)
                    continue;

                // Column i labels round i on the left half and round numColumns - 1 - i on the
                // right; with 3 rounds, columns 3 and 4 label rounds 1 and 0.
                var round = i < _PartyMode.NumRounds ? i : numColumns - 1 - i;
                _RoundLabels[i].X = _Margin + i * columnWidth + columnWidth / 2f;
                _RoundLabels[i].Text = _GetRoundName(round);
            }

            // The champion label and name are placed at the horizontal centre of the final box.
            var finalsRect = _GetBoxRect(_PartyMode.NumRounds - 1, 0);
            _Texts[_TextChampionLabel].X = finalsRect.X + finalsRect.W / 2f;
            _Texts[_TextChampion].X = finalsRect.X + finalsRect.W / 2f;
        }

        private void _SetMatchBoxVisible(CMatchBox matchBox, bool visible)
        {
            matchBox.Box.Visible = visible;
            // The active border is always hidden here; _UpdateMatchBox turns it back on for the
            // current match.
            matchBox.Active.Visible = false;
            for (var i = 0; i < 2; i++)
            {
                matchBox.Avatars[i].Visible = visible;
                matchBox.Names[i].Visible = visible;
                matchBox.Scores[i].Visible = visible;
            }
        }

        private void _UpdateMatchBox(CMatchBox matchBox, CTournamentMatch match, bool isCurrent)
        {
            var boxRect = _GetBoxRect(match.Round, match.Index);
            _SetMatchBoxVisible(matchBox, true);

            matchBox.Box.MaxRect = boxRect;
            // The border rect grows the box by _ActiveBorder on every side.
            matchBox.Active.MaxRect = new SRectF(boxRect.X - _ActiveBorder, boxRect.Y - _ActiveBorder, boxRect.W + 2f * _ActiveBorder, boxRect.H + 2f * _ActiveBorder,
                                                 _Statics[_StaticMatchActive].Rect.Z);
            matchBox.Active.Visible = isCurrent;

            const float nameStart = 38; // padding + avatar + gap
            // Scores show for matches actually played (not byes) and for the current match when it
            // is a rematch; in those cases _ScoreW is taken from the name width.
            var playedOrRematch = (match.Played && !match.Bye) || (_PartyMode.GameData.IsRematch && isCurrent);
            for (var slot = 0; slot < 2; slot++)
            {
                var player = slot == 0 ? match.Player1 : match.Player2;
                if (match == _AdvanceTarget && slot == _AdvanceSlot) // this row is displayed by the flying winner animation, name will appear when it has landed
                    player = -1;

                var rowTop = boxRect.Y + _BoxPadding + slot * _RowH;

                var avatar = matchBox.Avatars[slot];
                avatar.MaxRect = new SRectF(boxRect.X + 8f, rowTop + 4f, nameStart, nameStart, _Statics[_StaticMatchAvatar].Rect.Z);
                // Player -1 marks an empty row: it gets no avatar, and its name falls back to the
                // bye key or "?".
                avatar.Texture = player >= 0 ? CBase.Profiles.GetAvatar(_PartyMode.GameData.ProfileIds[player]) : null;
                avatar.Visible = player >= 0;

                var name = matchBox.Names[slot];
                name.X = boxRect.X + 16f + nameStart;
                name.Y = rowTop + (_RowH - name.Rect.H) / 2f;
                // For example, a 147.4-wide box leaves 147.4 - 38 - 24 = 85.4 for the name, or
                // 15.4 when scores are shown.
                name.W = boxRect.W - nameStart - _ColumnGap - (playedOrRematch ? _ScoreW : 0f);

                var score = matchBox.Scores[slot];
                score.X = boxRect.X + boxRect.W - 10f;
                score.Y = name.Y; // same, because right aligned

                if (player >= 0)
                    name.Text = _GetName(player);
                else if (match.Bye)
                    name.Text = "TR_SCREENMAIN_BYE";
                else
                    name.Text = "?";

                score.Text = playedOrRematch ? (slot == 0 ? match.Score1 : match.Score2).ToString() : string.Empty;

                // Played matches colour the winner and loser rows. Unplayed rows use the normal
                // colour only once the player is known, and the loser colour otherwise. The score
                // copies its row's colour.
                if (match.Played)
                    name.Color = match.Winner == slot ? _Texts[_TextMatchNameWinner].Color : _Texts[_TextMatchNameLoser].Color;
                else
                    name.Color = player >= 0 ? _Texts[_TextMatchName].Color : _Texts[_TextMatchNameLoser].Color;

                score.Color = name.Color;
            }
        }

        private void _AddLine(float x1, float y1, float x2, float y2)
        {
            // Requests past the pool are silently dropped, leaving that part of the bracket
            // undrawn.
            if (_NumLinesUsed >= _Lines.Count)
                return;

            var line = _Lines[_NumLinesUsed++];

            var z = _Statics[_StaticBracketLine].Rect.Z;
            // Only axis-aligned lines are drawn. Nearly equal y values make a horizontal bar;
            // anything else makes a vertical bar at x1, ignoring x2. Each bar is centred on the
            // given coordinate by half of _LineThickness.
            if (Math.Abs(y1 - y2) < 0.5f) // horizontal
                line.MaxRect = new SRectF(Math.Min(x1, x2), y1 - _LineThickness / 2f, Math.Abs(x2 - x1), _LineThickness, z);
            else // vertical
                line.MaxRect = new SRectF(x1 - _LineThickness / 2f, Math.Min(y1, y2), _LineThickness, Math.Abs(y2 - y1), z);

            line.Visible = true;
        }

        // connects one matchbox with the (upper of the) box matching its winner, mirrored for the columns on the right
        private void _AddConnector(CTournamentMatch match)
        {
            // A match feeds match Index / 2 of the next round.
            var boxRect = _GetBoxRect(match.Round, match.Index);
            var next = _GetBoxRect(match.Round + 1, match.Index / 2);

            // Boxes left of the final column leave from their right edge into the next box's left
            // edge; mirrored boxes go the other way.
            var outgoingOnRightSide = _GetColumn(match.Round, match.Index) < _PartyMode.NumRounds - 1;
            var outX = outgoingOnRightSide ? boxRect.X + boxRect.W : boxRect.X;
            var inX = outgoingOnRightSide ? next.X : next.X + next.W;
            var outY = boxRect.Y + boxRect.H / 2f;
            var inY = next.Y + next.H / 2f;

            // Semifinal boxes are alone in their column, centred at the same y as the final, so
            // one horizontal line reaches it.
            if (match.Round + 1 == _PartyMode.NumRounds - 1) // connects with the finals
                _AddLine(outX, outY, inX, outY);
            else // enters the next column via a comb shape at the middle of the way
            {
                // Each box draws a stub to the midpoint x. Only the upper box of a pair adds the
                // vertical spine down to its sibling and the line into the next box. The next
                // box's centre lies halfway between the pair (1/4 of the area, between 1/8 and
                // 3/8), so the spine crosses inY.
                var mid = (outX + inX) / 2f;
                _AddLine(outX, outY, mid, outY);
                if (match.Index % 2 == 0) // upper of two
                {
                    var lower = _GetBoxRect(match.Round, match.Index + 1);
                    _AddLine(mid, outY, mid, lower.Y + lower.H / 2f);
                    _AddLine(mid, inY, inX, inY);
                }
            }
        }

        private void _UpdateInfo()
        {
            // The champion and its particle effect need both a finished tournament and
            // _ChampionShown, so they stay hidden while a just-decided final is still in its
            // delay.
            var isFinished = _PartyMode.IsFinished;
            var nextMatch = _PartyMode.CurrentMatch;

            _Texts[_TextChampion].Visible = isFinished && _ChampionShown;
            _ParticleEffects[_ParticleEffectChampion].Visible = isFinished && _ChampionShown;
            _Texts[_TextNextMatch].Visible = !isFinished && nextMatch != null;
            _Texts[_TextRematch].Visible = !isFinished && _PartyMode.GameData.IsRematch;

            // The next-match text joins translated fragments with the two player names.
            if (isFinished)
                _Texts[_TextChampion].Text = _GetName(_PartyMode.FinalMatch.WinnerPlayer);
            else if (nextMatch != null)
                _Texts[_TextNextMatch].Text = CBase.Language.Translate("TR_SCREENMAIN_NEXT_MATCH", PartyModeId) + " " + _GetName(nextMatch.Player1) + " " +
                                              CBase.Language.Translate("TR_SCREENMAIN_VERSUS", PartyModeId) + " " + _GetName(nextMatch.Player2);
        }
    }
}
