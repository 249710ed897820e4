/*
 * Runs the game against a server started for each test and against scripted Peer clients, pressing
 * the online pages by their labels and waiting with Until and UntilShows for replies.
 * StartServerWith seeds the player's stored profile with a JSON fragment before StartOnline. The
 * client then connects, and peers join rooms, send friend requests and invites or queue for
 * ranked. The client's labels, Client state and Match state are checked as the messages arrive,
 * and refusals are checked by their message text with the balance left unchanged.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace SnowballSquad.Tests
{
    /// <summary>Issue 9: the online pages through their buttons against the server stand-in, then the rule faults.</summary>
    public sealed class OnlinePagesTests : Online
    {
        [Fact]
        public void OnlineRewardsBuyEquipAndClaimOnce()
        {
            StartServerWith("\"xp\":600,\"coins\":400");
            StartOnline();
            Press("ONLINE PVP");
            Press("CONNECT");
            UntilShows("Connected.");
            Press("ONLINE REWARDS");
            // 600 XP reads as level 3, and both ratings start at 1000.
            UntilShows("Level 3    /    400 coins");
            Assert.True(Shows("1v1 rating: 1000     2v2 rating: 1000     Total XP: 600"));
            Press("Berry frost\n150 COINS");
            // Buying Berry frost for 150 leaves 250 and equips it at once.
            UntilShows("Level 3    /    250 coins");
            Assert.NotNull(Find("Berry frost\nEQUIPPED"));
            Press("Glacier\nEQUIP");
            Until(() => Find("Glacier\nEQUIPPED") != null, "Glacier equipped");
            // Tier 3 needs 750 XP, more than the 600 held, so its button is disabled; tier 2 can
            // be claimed and pays 50, raising 250 to 300.
            Assert.False(Find("3\n750 XP").IsInteractable());
            Press("2\nCLAIM");
            UntilShows("Level 3    /    300 coins");
            Assert.NotNull(Find("2\nDONE"));
        }

        [Fact]
        public void OnlineRewardsRefuseSecondClaimAndPurchaseWithoutCoins()
        {
            StartServerWith("\"xp\":600,\"coins\":100");
            StartOnline();
            Press("ONLINE PVP");
            Press("CONNECT");
            UntilShows("Connected.");
            Press("ONLINE REWARDS");
            UntilShows("Level 3    /    100 coins");
            var tier = Find("2\nCLAIM");
            // Both clicks go out before any reply arrives, so only the server's check can stop the
            // second; the tier pays 50 once, taking 100 to 150.
            tier.onClick.Invoke(); tier.onClick.Invoke();   // a double tap: the second claim is refused
            UntilShows("Tier 2 is already claimed.");
            Assert.True(Shows("Level 3    /    150 coins"));
            Press("Golden hour\n250 COINS");
            UntilShows("Not enough coins: 250 needed.");
            // 250 needed against 150 held: the refusal leaves both the balance and the item's buy
            // label unchanged.
            Assert.True(Shows("Level 3    /    150 coins") && Find("Golden hour\n250 COINS") != null);
        }

        [Fact]
        public void RoomsByCodeStartMatchesWithTheChosenCharacter()
        {
            StartServer();
            StartOnline();
            Press("ONLINE PVP");
            Press("CONNECT");
            UntilShows("Connected.");
            using var host = new Peer(Address, "Host");
            // The peer creates a 1v1 room; the code is typed in lower case, so the join must not
            // depend on letter case.
            host.Send("create", size: 1);
            string code = (string)host.Next("room")["code"];
            Type("ROOM CODE", code.ToLowerInvariant());
            Press("JOIN ROOM");
            Until(() => Match.Online, "the 1v1 room match");
            // Escape held for one frame leaves the online match and returns to the menu.
            Input.SetKey(KeyCode.Escape, true); Frames(1); Input.SetKey(KeyCode.Escape, false);
            Assert.True(Match.InMenu && !Match.Online);
            host.Next("state", m => (bool)m["done"]);           // leaving forfeits

            Press("ONLINE PVP");
            // MOSS is chosen before hosting, and the server reports it as character 1 below.
            Press("MOSS");
            Press("HOST 2V2");
            UntilShows("  /  1 of 4 players");
            code = Client.RoomCode;
            Assert.True(Shows("Room " + code + "  /  1 of 4 players"));
            using Peer a = new Peer(Address, "A"), b = new Peer(Address, "B"), c = new Peer(Address, "C");
            // Three peers fill the 2v2 room to four players, which starts the match.
            foreach (var peer in new[] { a, b, c }) peer.Send("join", code: code);
            Until(() => Match.Online, "the 2v2 room match");
            var players = c.Next("state")["players"].AsArray();
            var me = players.First(p => (string)p["id"] == Client.AccountId);
            Assert.Equal(1, (int)me["character"]);
            // Finds the other player on the client's team in the state message, so its z can be
            // compared with the second ally's position.
            var mate = players.First(p => (string)p["id"] != Client.AccountId && (int)p["team"] == (int)me["team"]);
            Assert.Same(Match.Allies[0], Match.Player);
            Assert.Equal((float)mate["z"], Match.Allies[1].transform.position.z, 1);    // the teammate on Allies[1]
            Assert.Equal(2, Match.Enemies.Count(e => e.gameObject.activeSelf));
            Frames(1);                                           // the HUD shows the online match from the next frame
            Press("LEAVE");
            Assert.True(Match.InMenu);
        }

        [Fact]
        public void JoiningUnknownRoomIsRefused()
        {
            StartServer();
            StartOnline();
            Press("ONLINE PVP");
            Press("CONNECT");
            UntilShows("Connected.");
            Type("ROOM CODE", "ZZZZZ");
            Press("JOIN ROOM");
            UntilShows("No room with code ZZZZZ.");
            Assert.False(Match.Online);
            // A refused join leaves no room code behind.
            Assert.Equal("", Client.RoomCode);
        }

        [Fact]
        public void OnlineLockerConnectsThenBuysAndEquips()
        {
            StartServerWith("\"coins\":300");
            StartOnline();
            Press("LOCKER");
            Press("ONLINE");
            Press("CONNECT FOR ONLINE INVENTORY");
            UntilShows("300 COINS / COSMETICS ONLY");
            Press("SNOWBALLS");
            Press("BUY 100");
            UntilShows("200 COINS / COSMETICS ONLY");
            // Profile.ball holds the equipped ball index as the server reports it.
            Assert.Equal(1, Client.Profile.ball);
            Press("EQUIP");                                    // back to the classic ball
            Until(() => Client.Profile.ball == 0, "the classic ball equipped");
            Press("PACKS");
            Press("BUY 150");
            UntilShows("50 COINS / COSMETICS ONLY");
            // At 50 coins both the 250 pack and, on the coats tab, the 150 coat are disabled.
            Assert.False(Find("BUY 250").IsInteractable());
            Press("COATS");
            Assert.False(Find("BUY 150").IsInteractable());
        }

        [Fact]
        public void FriendsRequestsPagesInvitesAndRename()
        {
            StartServer();
            StartOnline();
            Press("FRIENDS");
            Press("CONNECT");
            UntilShows("YOUR FRIEND CODE   ");
            Press("COPY CODE");
            string code = GUIUtility.systemCopyBuffer;
            // The copied code is the one on screen, and it is six characters long.
            Assert.True(Shows("YOUR FRIEND CODE   " + code) && code.Length == 6, code);

            using Peer ann = new Peer(Address, "Ann"), bo = new Peer(Address, "Bo"), cy = new Peer(Address, "Cy"), di = new Peer(Address, "Di");
            // Each peer waits for its own social update before the next one sends, so the three
            // requests arrive one after another.
            foreach (var peer in new[] { ann, bo, cy }) { peer.Send("friend_add", code: code); peer.Next("social"); }
            UntilShows("Cy / friend request");
            Press("ACCEPT");                                   // the first row: Ann
            UntilShows("Ann / ONLINE");
            Type("FRIEND CODE", (string)di.Profile["code"]);
            Press("ADD FRIEND");
            // Four rows need a second page; after the cancel, three rows fit on one, as checked
            // further down.
            Until(() => Find("NEXT").IsInteractable(), "a second page");   // Bo, Cy, Ann, Di: four rows
            Press("NEXT");
            // The sent request shows on page two, while a received request from page one does not.
            Assert.True(Shows("Di / request sent") && !Shows("Bo / friend request"));
            di.Next("social", m => m["requests"].AsArray().Count == 1);
            Press("CANCEL");
            Until(() => !Shows("Di / request sent"), "the request cancelled");
            di.Next("social", m => m["requests"].AsArray().Count == 0);
            Assert.False(Find("PREVIOUS").IsInteractable());    // three rows left: back on one page
            Press("DECLINE");                                  // Bo
            Until(() => !Shows("Bo / friend request"), "Bo declined");

            Type("DISPLAY NAME", "Frosty");
            Press("SAVE NAME");
            // The new name reaches the friend in that friend's next social update.
            ann.Next("social", m => m["friends"].AsArray().Any(f => (string)f["name"] == "Frosty"));
            Press("HOST 2V2");
            UntilShows("of 4 players");
            Press("INVITE");
            ann.Next("social", m => m["invites"].AsArray().Count == 1);
            // The friend accepts the room invite by the client's account id, bringing the room to
            // two players.
            ann.Send("accept_invite", target: Client.AccountId);
            UntilShows("2 of 4 players");

            Press("ACCEPT");                                   // Cy
            UntilShows("Cy / ONLINE");
            // The friend now hosts a two-per-side room and invites the client; joining moves the
            // client into that room, so the peer sees two members.
            cy.Send("create", size: 2);
            string room = (string)cy.Next("room")["code"];
            cy.Send("friend_invite", target: Client.AccountId);
            UntilShows("Cy invited you to team up");
            Press("JOIN TEAM");
            UntilShows("Room " + room + "  /  2 of 4 players");
            cy.Next("room", m => (int)m["count"] == 2);
            Press("REMOVE");                                   // Ann
            Until(() => !Shows("Ann / ONLINE"), "Ann removed");
            ann.Next("social", m => m["friends"].AsArray().Count == 0);
        }

        [Fact]
        public void RankedPageShowsPlacementsTierAndRatingAfterMatch()
        {
            // Seeded profile: a 1v1 rating of 1250 after 6 games with 4 wins and a last change of
            // +12; the 2v2 ladder, at 2 games, is still in placements and shows as 2 of 5.
            StartServerWith("\"r1\":1250,\"games1\":6,\"wins1\":4,\"delta1\":12,\"r2\":1040,\"games2\":2");
            StartOnline();
            Press("RANKED");
            Press("CONNECT TO RANKED");
            UntilShows("GOLD");
            Assert.True(Shows("1250 RATING"));
            // 50 points from 1250 puts the next tier at 1300.
            Assert.True(Shows("50 POINTS TO PLATINUM"));
            Assert.True(Shows("4 WINS / 6 MATCHES   LAST +12"));
            Assert.True(Shows("PLACEMENTS"));
            Assert.True(Shows("2 / 5 MATCHES"));

            using var rival = new Peer(Address);                  // rated 1000: a win from 1250 is worth 6
            rival.Send("queue", size: 1);
            Press("FIND 1V1 MATCH");
            Until(() => Match.Online, "the ranked match");
            // The rival leaving ends the match as a win for the client.
            rival.Send("leave");
            Until(() => Match.Phase == MatchPhase.Finished, "the result", 6);
            Assert.Equal("YOU WIN!", Match.Result);
            Until(() => Client.Profile.r1 == 1256, "the profile refreshed after the match");
            Frames(2);                                           // the refresh leaves the result in view
            // The front end stays closed after the refresh, so no menu covers the result screen.
            Assert.False(Object.FindFirstObjectByType<FrontEnd>().IsOpen);
            Assert.True(Shows("YOU WIN!") && !Shows("Match in progress"), string.Join(" | ", Labels()));
            Press("MAIN MENU");
            Press("RANKED");
            UntilShows("1256 RATING");
            // After the win the tallies move to 5 of 7 and the last change to +6, which matches
            // the 1256 rating.
            Assert.True(Shows("5 WINS / 7 MATCHES   LAST +6"));
        }
    }
}
