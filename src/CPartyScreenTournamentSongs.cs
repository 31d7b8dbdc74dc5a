/*
 * Song selection step of the tournament. It loads source, sorting, category, playlist, game mode
 * and medley count from GameData on show, and saves them back on both Back and Next, so the
 * choices are kept whichever way the screen is left.
 */
using VocaluxeLib;
using VocaluxeLib.Menu;

namespace VocaluxeLib.PartyModes.Tournament
{
    internal class CPartyScreenTournamentSongs : CMenuPartySongSelection
    {
        private new CPartyModeTournament _PartyMode;

        protected override int _ScreenVersion => 1;

        public override void Init()
        {
            base.Init();

            _PartyMode = (CPartyModeTournament)base._PartyMode;
        }

        public override void OnShow()
        {
            // These are set before base.OnShow so the base screen starts from the stored choices.
            Source = _PartyMode.GameData.SongSource;
            Sorting = _PartyMode.GameData.Sorting;
            Category = _PartyMode.GameData.CategoryIndex;
            Playlist = _PartyMode.GameData.PlaylistId;
            SongMode = _PartyMode.GameData.GameMode;
            NumMedleySongs = _PartyMode.GameData.NumMedleySongs;
            base.OnShow();
        }

        public override void Back()
        {
            _SaveConfig();
            _PartyMode.Back();
        }

        public override void Next()
        {
            _SaveConfig();
            _PartyMode.Next();
        }

        public override bool UpdateGame() => true;

        protected override void _SetAllowedOptions()
        {
            base._SetAllowedOptions();

            // Song modes are limited to normal, duet and medley, replacing the list the base just
            // set.
            AllowedSongModes = new[] { EGameMode.TR_GAMEMODE_NORMAL, EGameMode.TR_GAMEMODE_DUET, EGameMode.TR_GAMEMODE_MEDLEY };
        }

        private void _SaveConfig()
        {
            _PartyMode.GameData.SongSource = Source;
            _PartyMode.GameData.Sorting = Sorting;
            _PartyMode.GameData.CategoryIndex = Category;
            _PartyMode.GameData.PlaylistId = Playlist;
            _PartyMode.GameData.GameMode = SongMode;
            _PartyMode.GameData.NumMedleySongs = NumMedleySongs;
        }
    }
}
