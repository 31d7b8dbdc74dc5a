/*
 * Drives the tournament party mode through the xUnit tests by sending key and mouse events to
 * whichever menu the static graphics host shows, then checks screen types, bracket data and drawn
 * text. Each test starts on the config screen and steps forward with the helpers: config, then
 * names via ToSongs, then songs, then main. Sing stands in for a sung round. It sets the points of
 * players 0 and 1, then calls RoundFinished to return to the main screen.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using VocaluxeLib;
using VocaluxeLib.Menu;
using VocaluxeLib.PartyModes.Tournament;
using Xunit;

// The host's services are static, so the tests run one at a time, each on a party mode started as the example starts it.
public class TournamentTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets a freshly started mode read
    /// from the SampleData folder.
    /// </summary>
    private readonly CPartyModeTournament _Mode = (CPartyModeTournament)Program.Start(Path.Combine(AppContext.BaseDirectory, "SampleData"));

    /// <summary>
    /// Typed as object because the host shows either a party menu or an EScreen value such as Sing
    /// or Party.
    /// </summary>
    private static object Shown => CBase.Graphics.Shown;
    /// <summary>
    /// Casts to CMenu, so it only works while a party screen is shown.
    /// </summary>
    private static string View => ((CMenu)Shown).Draw();

    private static void Press(params Keys[] keys)
    {
        foreach (var key in keys)
            ((CMenu)Shown).HandleInput(new SKeyEvent { Key = key });
    }

    /// <summary>
    /// Enumerable.Repeat throws on a negative count, so ToSongs needs numPlayer of at least 3.
    /// </summary>
    private static void Press(Keys key, int times) => Press(Enumerable.Repeat(key, times).ToArray());

    private static void Click(int x, int y, bool right = false) => ((CMenu)Shown).HandleMouse(new SMouseEvent { X = x, Y = y, LB = !right, RB = right });

    /// <summary>Config screen: from its default of 8 to numPlayer, then the first numPlayer profiles.</summary>
    private static void ToSongs(int numPlayer)
    {
        // Moves from the default of 8 down to 3, then up to the target. For 5 players: 8 − 5 = 3,
        // then 3 + 2 = 5.
        Press(Keys.Left, 5);
        Press(Keys.Right, numPlayer - 3);
        Press(Keys.Enter);
        // One Right-then-Down pair per player fills the name slots in profile list order.
        for (var i = 0; i < numPlayer; i++)
            Press(Keys.Right, Keys.Down);
        Press(Keys.Enter);
    }

    /// <summary>Songs screen: changes option row by the given steps and goes back to the first row.</summary>
    private static void SetOption(int row, int steps)
    {
        // Rows are counted from the first row, and the final Up press returns there, so calls can
        // be chained.
        Press(Keys.Down, row);
        Press(Keys.Right, steps);
        Press(Keys.Up, row);
    }

    private void Sing(int points1, int points2)
    {
        // Enter on the main screen starts the current match.
        Press(Keys.Enter);
        Assert.Equal(EScreen.Sing, Shown);
        CBase.Game.Players[0].Points = points1;
        CBase.Game.Players[1].Points = points2;
        // The points must be set before RoundFinished, which reads them to decide the match.
        _Mode.RoundFinished();
        Assert.IsType<CPartyScreenTournamentMain>(Shown);
    }

    [Fact]
    public void ScreensFollowWithNextAndBack()
    {
        Assert.IsType<CPartyScreenTournamentConfig>(Shown);
        Press(Keys.Enter);
        Assert.IsType<CPartyScreenTournamentNames>(Shown);
        // Picking only one name out of eight keeps the names screen open.
        Press(Keys.Right, Keys.Enter);
        Assert.IsType<CPartyScreenTournamentNames>(Shown);
        Press(Keys.Escape);
        ToSongs(8);
        Assert.IsType<CPartyScreenTournamentSongs>(Shown);
        Press(Keys.Enter);
        Assert.IsType<CPartyScreenTournamentMain>(Shown);
        // Three Escape presses step back from main through songs and names to config.
        Press(Keys.Escape, Keys.Escape, Keys.Escape);
        Assert.IsType<CPartyScreenTournamentConfig>(Shown);
        // A right click here leaves the mode entirely.
        Click(100, 1000, right: true);
        Assert.Equal(EScreen.Party, Shown);
    }

    [Fact]
    public void PlayerNumberReachesNamesAndBracketAndPicksAreKept()
    {
        Press(Keys.Left, 3);
        // Leaving the names screen with Escape still keeps the two profiles already picked.
        Press(Keys.Enter, Keys.Right, Keys.Down, Keys.Right, Keys.Escape);
        Assert.Equal(2, _Mode.GameData.ProfileIds.Count);
        Press(Keys.Enter, Keys.Down, Keys.Right, Keys.Down, Keys.Right, Keys.Down, Keys.Right, Keys.Enter, Keys.Enter);
        Assert.Equal(5, _Mode.GameData.ProfileIds.Count);
        Assert.Equal(CBase.Profiles.All.Take(5).Select(p => p.ID), _Mode.GameData.ProfileIds);
        // Five players fill an 8-slot bracket, giving 3 rounds, 4 first-round matches and 8 − 5 =
        // 3 byes.
        Assert.Equal(3, _Mode.NumRounds);
        Assert.Equal(3, _Mode.GameData.Rounds[0].Count(m => m.Bye));

        // Dropping to 3 players trims the picks to the first three profiles.
        Press(Keys.Escape, Keys.Escape, Keys.Escape, Keys.Left, Keys.Left, Keys.Enter);
        Assert.Equal(3, _Mode.GameData.NumPlayer);
        Assert.Equal(CBase.Profiles.All.Take(3).Select(p => p.ID), _Mode.GameData.ProfileIds);
    }

    [Fact]
    public void SongsScreenOffersTournamentModesAndKeepsOptionsOnBack()
    {
        ToSongs(4);
        var songs = (CPartyScreenTournamentSongs)Shown;
        Assert.Equal(new[] { EGameMode.TR_GAMEMODE_NORMAL, EGameMode.TR_GAMEMODE_DUET, EGameMode.TR_GAMEMODE_MEDLEY }, songs.AllowedSongModes);
        // Three steps cycle through all three modes and land back on normal.
        SetOption(4, 3);
        Assert.Equal(EGameMode.TR_GAMEMODE_NORMAL, songs.SongMode);
        SetOption(4, 2);
        SetOption(0, 2);
        // Going back stores the chosen mode in GameData, and returning restores the mode and the
        // playlist source.
        Press(Keys.Escape);
        Assert.Equal(EGameMode.TR_GAMEMODE_MEDLEY, _Mode.GameData.GameMode);
        Press(Keys.Enter);
        Assert.Equal(EGameMode.TR_GAMEMODE_MEDLEY, songs.SongMode);
        Assert.Equal(ESongSource.Playlist, songs.Source);
    }

    [Theory]
    [InlineData(5, 3, 3)]
    [InlineData(16, 4, 0)]
    public void BracketGivesByesToTheLastPlayers(int numPlayer, int numRounds, int numByes)
    {
        ToSongs(numPlayer);
        Press(Keys.Enter);
        var rounds = _Mode.GameData.Rounds;
        Assert.Equal(numRounds, _Mode.NumRounds);
        // The first round has half the bracket size: 4 matches for 5 players, 8 for 16.
        Assert.Equal(1 << (numRounds - 1), rounds[0].Length);
        Assert.All(rounds[0].TakeLast(numByes), m => Assert.True(m.Bye && m.Played && m.Player2 == -1));
        // Players are seeded in index order; the −1 bye slots are skipped.
        Assert.Equal(Enumerable.Range(0, numPlayer), rounds[0].SelectMany(m => new[] { m.Player1, m.Player2 }).Where(p => p >= 0));
        // Bye winners already occupy second-round slots, one for each bye.
        Assert.Equal(numByes, rounds[1].Sum(m => (m.Player1 >= 0 ? 1 : 0) + (m.Player2 >= 0 ? 1 : 0)));
        Assert.Same(rounds[0][0], _Mode.CurrentMatch);
        Assert.Equal(0, _Mode.GameData.NumMatchesPlayed);
        Assert.Contains("Next match: Alice vs Ben", View);
    }

    [Fact]
    public void ResultsAdvanceWinnersTiesRematchAndTheFinalCrownsTheChampion()
    {
        ToSongs(3);
        Press(Keys.Enter);
        var first = _Mode.CurrentMatch;
        // Three players give match (0,1) plus a bye for player 2. A tie keeps the same match as a
        // rematch.
        Sing(50, 50);
        Assert.True(_Mode.GameData.IsRematch);
        Assert.Same(first, _Mode.CurrentMatch);
        Assert.Contains("Tie!", View);

        Sing(40, 70);
        Assert.False(_Mode.GameData.IsRematch);
        // Player 1 wins the rematch and meets player 2, who had the bye, in the final.
        Assert.Equal(1, first.Winner);
        Assert.Equal(1, _Mode.FinalMatch.Player1);
        Assert.Equal(2, _Mode.FinalMatch.Player2);

        Sing(90, 10);
        Assert.True(_Mode.IsFinished);
        Assert.Null(_Mode.CurrentMatch);
        // The count is 3, not 2, so the tied round is counted as played.
        Assert.Equal(3, _Mode.GameData.NumMatchesPlayed);
        Assert.Equal(1, _Mode.FinalMatch.WinnerPlayer);
        // The wait lets the time-based winner display advance before UpdateGame redraws it.
        Thread.Sleep(700);
        ((CMenu)Shown).UpdateGame();
        Assert.Contains("Ben  @960,400", View);
        Press(Keys.Escape);
        Assert.Equal(EScreen.Party, Shown);
    }

    [Fact]
    public void MainScreenOffersBackBeforeAnyMatchThenAsksBeforeExit()
    {
        ToSongs(3);
        Press(Keys.Enter);
        Assert.Contains("> [Next round]", View);
        Assert.Contains("[Back]", View);
        Assert.DoesNotContain("[Exit]", View);

        Sing(60, 40);
        // After a match is played, Back is no longer offered; Escape opens a confirmation with No
        // preselected.
        Assert.DoesNotContain("[Back]", View);
        Press(Keys.Escape);
        Assert.Contains("> [No]", View);
        Press(Keys.Enter);
        Assert.DoesNotContain("[Yes]", View);
        // Exiting is asked again by mouse, and the click at (800,600) confirms.
        Click(100, 1000);
        Assert.Contains("Really end", View);
        Click(800, 600);
        Assert.Equal(EScreen.Party, Shown);
    }

    [Fact]
    public void MatchSingsFittingSongsFromTheChosenSource()
    {
        ToSongs(3);
        SetOption(0, 2);
        SetOption(4, 1);
        Press(Keys.Enter, Keys.Enter);
        Assert.Equal(EScreen.Sing, Shown);
        Assert.Equal(_Mode.GameData.ProfileIds.Take(2), CBase.Game.Players.Select(p => p.ProfileID));
        Assert.Equal(EGameMode.TR_GAMEMODE_DUET, CBase.Game.GameMode);
        // Repeated Next calls each pick a single song, and every pick comes from the three duet
        // songs of the chosen source.
        for (var i = 0; i < 20; i++)
        {
            _Mode.Next();
            Assert.Contains(Assert.Single(CBase.Game.Songs).Title, new[] { "Two Hearts", "Side by Side", "Call and Answer" });
        }

        _Mode.Back();
        SetOption(0, 1);
        SetOption(4, 1);
        SetOption(5, 1);
        Press(Keys.Enter, Keys.Enter);
        // The medley round draws four distinct songs that have medley parts.
        Assert.Equal(4, CBase.Game.Songs.Distinct().Count(s => s.HasMedley));

        _Mode.Back();
        SetOption(0, 1);
        SetOption(1, 1);
        SetOption(4, 2);
        Press(Keys.Enter, Keys.Enter);
        // With this setting combination no match starts, so the main screen stays shown and no
        // match is counted.
        Assert.IsType<CPartyScreenTournamentMain>(Shown);
        Assert.Equal(0, _Mode.GameData.NumMatchesPlayed);
    }
}
