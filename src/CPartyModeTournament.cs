using System;
using System.Collections.Generic;
using System.Linq;
using VocaluxeLib;
using VocaluxeLib.Menu;
using VocaluxeLib.Songs;

namespace VocaluxeLib.PartyModes.Tournament
{
    public class CTournamentGameData
    {
        public int NumPlayer = 8;
        public List<Guid> ProfileIds = new();

        public ESongSource SongSource = ESongSource.AllSongs;
        public ESongSorting Sorting = ESongSorting.Artist;
        public int CategoryIndex;
        public int PlaylistId;
        public EGameMode GameMode = EGameMode.TR_GAMEMODE_NORMAL;
        public int NumMedleySongs = 3;

        /// <summary>
        /// One array of matches per round, the final last.
        /// </summary>
        public CTournamentMatch[][] Rounds = Array.Empty<CTournamentMatch[]>();
        public CTournamentMatch LastDecidedMatch;
        public int NumMatchesPlayed;
        public bool IsRematch;
    }

    /// <summary>
    /// Knockout tournament for up to 16 singers: config, names, songs, then the main screen with the bracket.
    /// </summary>
    public class CPartyModeTournament : CPartyMode
    {
        private static readonly string[] _ScreenOrder =
        {
            nameof(CPartyScreenTournamentConfig), nameof(CPartyScreenTournamentNames), nameof(CPartyScreenTournamentSongs), nameof(CPartyScreenTournamentMain)
        };
        private const int _MainStage = 3;

        private readonly Random _Random = new();
        private int _Stage;

        public CTournamentGameData GameData = new();

        public int NumRounds => GameData.Rounds.Length;
        /// <summary>
        /// The first match in round order that is not played; null when the final is played.
        /// </summary>
        public CTournamentMatch CurrentMatch => GameData.Rounds.SelectMany(r => r).FirstOrDefault(m => !m.Played);
        public CTournamentMatch FinalMatch => GameData.Rounds[NumRounds - 1][0];
        public bool IsFinished => NumRounds > 0 && FinalMatch.Played;

        public override CMenuParty GetStartScreen()
        {
            _Stage = 0;
            return Screens[_ScreenOrder[0]];
        }

        public override void Next()
        {
            if (_Stage == _MainStage)
            {
                _StartMatch();
                return;
            }

            // Built afresh on the way to the main screen; Back from there is only offered before any match.
            if (++_Stage == _MainStage)
                _BuildBracket();
            CBase.Graphics.FadeTo(Screens[_ScreenOrder[_Stage]]);
        }

        public override void Back()
        {
            if (_Stage == 0)
                CBase.Graphics.FadeTo(EScreen.Party);
            else
                CBase.Graphics.FadeTo(Screens[_ScreenOrder[--_Stage]]);
        }

        public override void RoundFinished()
        {
            var match = CurrentMatch;
            match.Score1 = CBase.Game.Players[0].Points;
            match.Score2 = CBase.Game.Players[1].Points;
            GameData.NumMatchesPlayed++;

            // A tie keeps the match current for a rematch.
            GameData.IsRematch = match.Score1 == match.Score2;
            if (!GameData.IsRematch)
            {
                match.Winner = match.Score1 > match.Score2 ? 0 : 1;
                _Decide(match);
                GameData.LastDecidedMatch = match;
            }
            CBase.Graphics.FadeTo(Screens[_ScreenOrder[_MainStage]]);
        }

        private void _BuildBracket()
        {
            var numPlayer = GameData.NumPlayer;
            var numRounds = 0;
            while (1 << numRounds < numPlayer)
                numRounds++;

            GameData.Rounds = new CTournamentMatch[numRounds][];
            for (var r = 0; r < numRounds; r++)
            {
                GameData.Rounds[r] = new CTournamentMatch[1 << (numRounds - 1 - r)];
                for (var i = 0; i < GameData.Rounds[r].Length; i++)
                    GameData.Rounds[r][i] = new CTournamentMatch { Round = r, Index = i };
            }
            GameData.LastDecidedMatch = null;
            GameData.NumMatchesPlayed = 0;
            GameData.IsRematch = false;

            // The first matches get two players each, the last ones one player and a bye.
            var firstRound = GameData.Rounds[0];
            var numByes = (1 << numRounds) - numPlayer;
            var player = 0;
            foreach (var match in firstRound)
            {
                match.Player1 = player++;
                if (match.Index < firstRound.Length - numByes)
                    match.Player2 = player++;
                else
                {
                    match.Bye = true;
                    _Decide(match);
                }
            }
        }

        /// <summary>
        /// Marks the match played and moves its winner to match Index / 2 of the next round, row Index % 2.
        /// </summary>
        private void _Decide(CTournamentMatch match)
        {
            match.Played = true;
            if (match.Round + 1 >= NumRounds)
                return;

            var next = GameData.Rounds[match.Round + 1][match.Index / 2];
            if (match.Index % 2 == 0)
                next.Player1 = match.WinnerPlayer;
            else
                next.Player2 = match.WinnerPlayer;
        }

        /// <summary>
        /// Draws the songs from the chosen source that fit the game mode and hands the host the sing round.
        /// Without a fitting song the match does not start.
        /// </summary>
        private void _StartMatch()
        {
            var match = CurrentMatch;
            var songs = GameData.SongSource switch
            {
                ESongSource.Category => CBase.Songs.GetCategories(GameData.Sorting).ElementAtOrDefault(GameData.CategoryIndex)?.Songs,
                ESongSource.Playlist => CBase.Songs.Playlists.FirstOrDefault(p => p.ID == GameData.PlaylistId)?.Songs,
                _ => CBase.Songs.All
            } ?? new List<CSong>();
            var fitting = songs.Distinct().Where(s => GameData.GameMode switch
            {
                EGameMode.TR_GAMEMODE_DUET => s.IsDuet,
                EGameMode.TR_GAMEMODE_MEDLEY => s.HasMedley,
                _ => true
            }).ToList();
            if (fitting.Count == 0)
                return;

            CBase.Game.Players = new[]
            {
                new CPlayer { ProfileID = GameData.ProfileIds[match.Player1] }, new CPlayer { ProfileID = GameData.ProfileIds[match.Player2] }
            };
            CBase.Game.Songs = fitting.OrderBy(_ => _Random.Next()).Take(GameData.GameMode == EGameMode.TR_GAMEMODE_MEDLEY ? GameData.NumMedleySongs : 1).ToList();
            CBase.Game.GameMode = GameData.GameMode;
            CBase.Graphics.FadeTo(EScreen.Sing);
        }
    }
}
