/*
 * Lets the user choose how many singers take part, from 3 to 16, on one select slide, then writes
 * that count into the tournament's game data and moves the mode on. Init names the theme elements,
 * and LoadTheme needs those names before it can fill the slide. OnShow sets the slide from the
 * stored count, so coming back to this screen keeps the last choice. Back or Escape, a right
 * click, or the back button returns through the mode. Enter or a left click on the selection
 * either goes back or goes on, depending on which button is selected.
 */
using VocaluxeLib;
using VocaluxeLib.Menu;

namespace VocaluxeLib.PartyModes.Tournament
{
    /// <summary>
    /// First screen: how many sing in the tournament.
    /// </summary>
    public class CPartyScreenTournamentConfig : CPartyScreenTournament
    {
        private const string _TextNumPlayer = "TextNumPlayer";
        private const string _SelectSlideNumPlayer = "SelectSlideNumPlayer";
        private const string _ButtonNext = "ButtonNext";
        private const string _ButtonBack = "ButtonBack";

        /// <summary>
        /// Slide index 0 stands for this count, so index 5 means 8 players and the default of 8
        /// shows as index 5.
        /// </summary>
        private const int _MinPlayers = 3;
        /// <summary>
        /// The main screen's pools hold 15 matches, a 16-player bracket.
        /// </summary>
        private const int _MaxPlayers = 16;

        protected override int _ScreenVersion => 1;

        public override void Init()
        {
            base.Init();

            _ThemeTexts = new[] { _TextNumPlayer };
            _ThemeButtons = new[] { _ButtonNext, _ButtonBack };
            _ThemeSelectSlides = new[] { _SelectSlideNumPlayer };
        }

        public override void LoadTheme(string xmlPath)
        {
            base.LoadTheme(xmlPath);

            // Adds the 14 values "3" to "16", in the order that the index arithmetic in OnShow and
            // _OnSelect relies on.
            for (var i = _MinPlayers; i <= _MaxPlayers; i++)
                _SelectSlides[_SelectSlideNumPlayer].AddValue(i.ToString());
        }

        public override void OnShow()
        {
            base.OnShow();

            // Turns the stored count back into a slide index (8 - 3 = 5) and selects the slide, so
            // Left and Right change the count at once.
            _SelectSlides[_SelectSlideNumPlayer].Selection = _PartyMode.GameData.NumPlayer - _MinPlayers;
            _SelectElement(_SelectSlides[_SelectSlideNumPlayer]);
        }

        public override bool HandleInput(SKeyEvent keyEvent)
        {
            base.HandleInput(keyEvent);

            // Only key events that are not typed characters lead to Back or select.
            if (!keyEvent.KeyPressed)
            {
                switch (keyEvent.Key)
                {
                    case Keys.Back:
                    case Keys.Escape:
                        _PartyMode.Back();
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

            // A left click acts only when it lands on the element that is selected after the base
            // handler has run.
            if (mouseEvent.LB && _IsMouseOverCurSelection(mouseEvent))
                _OnSelect();

            if (mouseEvent.RB)
                _PartyMode.Back();

            return true;
        }

        private void _OnSelect()
        {
            // Only the back button goes back. Any other selection, the next button or the slide,
            // stores the count and goes on.
            if (_Buttons[_ButtonBack].Selected)
            {
                _PartyMode.Back();
                return;
            }

            // Enter on the slide goes on as well as on ButtonNext.
            _PartyMode.GameData.NumPlayer = _SelectSlides[_SelectSlideNumPlayer].Selection + _MinPlayers;
            _PartyMode.Next();
        }
    }
}
