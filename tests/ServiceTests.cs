// Job 15: the hiscore service's requests against the server stand-in, and a request that fails.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ServiceTests
{
    /// <summary>
    /// Each test gets its own service component, added after Play.Fresh.
    /// </summary>
    readonly ServiceController service;

    public ServiceTests()
    {
        Play.Fresh();
        service = new GameObject("Service").AddComponent<ServiceController>();
    }

    /// <summary>
    /// Turns a callback request into a value: the callback stores its argument, and frames run
    /// until it is set. A null argument would keep the wait going, so the tests box every answer,
    /// tuples included, into object.
    /// </summary>
    T Answer<T>(System.Action<System.Action<T>> request) where T : class
    {
        T answer = null;
        request(a => answer = a);
        Play.Until(() => answer != null);
        return answer;
    }

    [Fact]
    public void UploadsTheScoreThenFindsRanksPagesAndFriends()
    {
        Play.OtherPlayer("Ann", 50, sd: 9, star: 1, fbid: "f1");
        Play.OtherPlayer("Bob", 10, star: 4, fbid: "f2");
        PlayerPrefs.SetString("player_name", "Me & you");
        ZPlayerPrefs.SetInt("hiscore", 30);
        ZPlayerPrefs.SetInt("sd_hiscore", 12);
        ZPlayerPrefs.SetInt("trophy_points", 2);
        ZPlayerPrefs.SetString("facebook_id", "f3");

        Assert.True(Answer<object>(done => service.PostHiscore(ok => done(ok))) is true);
        int id = ZPlayerPrefs.GetInt("network_id");
        // The upload stores the id the server returned under network_id. With two players already
        // listed, it is 3.
        Assert.Equal(3, id);

        // The flag picks the board. On normal scores this player's 30 ranks 2nd of 3. On sudden
        // death scores it ranks 1st of the 2 players that have one.
        Assert.Equal((2, 3), Answer<object>(done => service.FindHiscore(false, (ok, rank, total) => done((rank, total)))));
        Assert.Equal((1, 2), Answer<object>(done => service.FindHiscore(true, (ok, rank, total) => done((rank, total)))));
        Assert.Equal(2, Answer<object>(done => service.FindHistar((ok, rank) => done(rank))));

        var page = Answer<Hiscore[]>(done => service.GetHiscore(1, 10, false, (ok, scores) => done(scores)));
        // The page starts at offset 1, below the top score, so it opens with this player's 30 and
        // then the 10. The name's ampersand comes back unchanged.
        Assert.Equal(new[] { "Me & you", "Bob" }, System.Array.ConvertAll(page, h => h.name));
        Assert.Equal((id, 30, 12, 2, "f3"), (page[0].id, page[0].score, page[0].sdScore, page[0].star, page[0].fbId));

        // Only listed ids come back, ordered by sudden death score (12 above 9), not by normal
        // score.
        var friends = Answer<Hiscore[]>(done => service.GetFriendHiscore(new List<string> { "f3", "f1" }, true, (ok, scores) => done(scores)));
        Assert.Equal(new[] { "Me & you", "Ann" }, System.Array.ConvertAll(friends, h => h.name));
    }

    // No server answers at the first address; the server answers the second with an HTTP error.
    [Theory]
    [InlineData("http://127.0.0.1:1/api/service.php")]
    [InlineData("/gone")]
    public void AFailedRequestAnswersFalseAndKeepsTheUploadPending(string url)
    {
        // A full address is used as given; a path is joined to the test server's address.
        ServiceController.SERVICE_URL = url.StartsWith("/") ? Play.Server.Url + url : url;
        PlayerPrefs.SetInt("pending_hiscore", 1);
        ZPlayerPrefs.SetInt("hiscore", 30);

        // With an upload pending, CheckPendingUpdate tries it again. Failure leaves
        // pending_hiscore at 1 and stores no network_id.
        service.CheckPendingUpdate();
        Assert.Equal((false, -1, -1), Answer<object>(done => service.FindHiscore(false, (ok, rank, total) => done((ok, rank, total)))));
        Assert.Equal((false, true), Answer<object>(done => service.GetHiscore(0, 10, false, (ok, scores) => done((ok, scores == null)))));
        Assert.Equal(1, PlayerPrefs.GetInt("pending_hiscore"));
        Assert.False(ZPlayerPrefs.HasKey("network_id"));
    }
}
