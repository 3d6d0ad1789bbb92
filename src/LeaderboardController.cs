/*
 * Owns a LeaderboardModel and fills it from asynchronous service calls, while Update hands it to
 * the view every frame. LoadLeaderboard builds a fresh model and starts on the global tab. The tab
 * methods set model.state before requesting data, and several callbacks check that state again, so
 * a late reply for a tab already left is dropped. Global and player pages are fetched per page,
 * while friend rankings are fetched once per mode and paged locally.
 */
using UnityEngine;
using System.Collections.Generic;

public class LeaderboardController : MonoBehaviour {

    public LeaderboardView leaderboardView;
    /// <summary>
    /// This is only a fallback; Start replaces it with the count the view computes, so paging
    /// offsets follow the visible rows.
    /// </summary>
    int rowsPerPage = 10;

    LeaderboardModel leaderboardModel;
    bool isVisible;

	void Start () {
        rowsPerPage = leaderboardView.CalculateRowsPerPage();
	}

    public void LoadLeaderboard(bool isSD) {
        // A new model on each open discards the friend ids and rankings cached during the previous
        // visit.
        leaderboardModel = new LeaderboardModel();
        leaderboardModel.gameMode = (isSD ? GameMode.SuddenDeath : GameMode.Normal);

        InitializeInformation();
        isVisible = true;
    }

    public void UnloadLeaderboard() {
        isVisible = false;
    }

    private void InitializeInformation() {
        // Runs alongside SwitchToWorld, not before it; rank and total are set whenever this reply
        // arrives.
        ServiceController.instance.FindHiscore(leaderboardModel.isSD, (bool success, int rank, int total) => {
            if(success) {
                leaderboardModel.playerRank = rank;
                leaderboardModel.totalPlayers = total;
            } else {
                Debug.Log("Failed to get player score information.");
            }
        });

        SwitchToWorld();
    }

    void Update () {
        leaderboardView.gameObject.SetActive(isVisible);
        if (isVisible) {
            leaderboardView.UpdateView(leaderboardModel);
        }
    }

    public void PreviousPage() {
        // currentPage stays null until the new page arrives. In friend mode the page is cut from
        // the cached rankings without a request.
        leaderboardModel.currentPage = null;
        leaderboardModel.pageStart -= rowsPerPage;

        if (leaderboardModel.state == LeaderboardState.Friend) {
            DisplayFriendRankings();
            return;
        }

        ServiceController.instance.GetHiscore(leaderboardModel.pageStart, rowsPerPage, leaderboardModel.isSD, (bool success, Hiscore[] scores) => {
            if (success) {
                leaderboardModel.currentPage = scores;
            }
        });
    }

    public void NextPage() {
        leaderboardModel.currentPage = null;
        leaderboardModel.pageStart += rowsPerPage;

        if (leaderboardModel.state == LeaderboardState.Friend) {
            DisplayFriendRankings();
            return;
        }

        ServiceController.instance.GetHiscore(leaderboardModel.pageStart, rowsPerPage, leaderboardModel.isSD, (bool success, Hiscore[] scores) => {
            if (success) {
                leaderboardModel.currentPage = scores;
            }
        });
    }

    public void SwitchToWorld() {
        leaderboardModel.state = LeaderboardState.Global;
        leaderboardModel.currentPage = null;

        ServiceController.instance.GetHiscore(0, rowsPerPage, leaderboardModel.isSD, (bool success, Hiscore[] scores) => {
            // The state check drops this reply if another tab was chosen while the request was in
            // flight.
            if (success && leaderboardModel.state == LeaderboardState.Global) {
                leaderboardModel.currentPage = scores;
                leaderboardModel.pageStart = 0;
            }
        });
    }

    public void SwitchToPlayer() {
        leaderboardModel.state = LeaderboardState.Player;
        leaderboardModel.currentPage = null;

        // A rank of 0 counts as not yet known, so the rank is fetched first and the page request
        // waits for it.
        if (leaderboardModel.playerRank == 0) {
            ServiceController.instance.FindHiscore(leaderboardModel.isSD, (bool success, int rank, int total) => {
                if (success) {
                    leaderboardModel.playerRank = rank;
                    leaderboardModel.totalPlayers = total;
                    FetchPlayerPage();
                }
            });
        } else {
            FetchPlayerPage();
        }
    }

    private void FetchPlayerPage() {
        // Start of the page that holds the player. Example: rank 23 with 10 rows gives 22 / 10 =
        // 2, times 10 = 20, which is a page of ranks 21 to 30.
        int start = (leaderboardModel.playerRank - 1) / rowsPerPage * rowsPerPage;
        ServiceController.instance.GetHiscore(start, rowsPerPage, leaderboardModel.isSD, (bool success, Hiscore[] scores) => {
            if (success && leaderboardModel.state == LeaderboardState.Player) {
                leaderboardModel.currentPage = scores;
                leaderboardModel.pageStart = start;
            }
        });
    }

    public void SwitchToFriend() {
        leaderboardModel.state = LeaderboardState.Friend;
        leaderboardModel.currentPage = null;

        if (leaderboardModel.friendIds == null) {
                // Without leaderboard permission nothing is requested, and currentPage stays null.
                if (FBController.instance.CheckLeaderboardPermission()) {
                    FBController.instance.GetFriendIds((bool success, List<string> ids) => {
                        if (success) {
                            leaderboardModel.friendIds = ids;
                            // The player's own id is added so the player appears among their
                            // friends.
                            leaderboardModel.friendIds.Add(ZPlayerPrefs.GetString("facebook_id"));
                            FetchFriendRankings();
                        }
                    });
                }
                // Returns in every case, so FetchFriendRankings runs only from the friend id
                // callback.
                return;
        }
        FetchFriendRankings();
    }

    private void FetchFriendRankings() {
        // Cached rankings for the current mode are reused; OnSwitchMode clears them.
        if (leaderboardModel.friendRankings != null) {
            FindAndSetPlayerInFriendList();
            DisplayFriendRankings();
            return;
        }

        ServiceController.instance.GetFriendHiscore(leaderboardModel.friendIds, leaderboardModel.isSD, (bool success, Hiscore[] scores) => {
            if (success) {
                // The rankings are stored even if the tab has changed, but they are shown only
                // when the friend tab is still active.
                leaderboardModel.friendRankings = scores;
                if (leaderboardModel.state == LeaderboardState.Friend) {
                    FindAndSetPlayerInFriendList();
                    DisplayFriendRankings();
                }
            }
        });
    }

    public void OnChangeName() {
        leaderboardView.nameChangeView.gameObject.SetActive(true);
    }

    public void OnChangeName(bool firstTime) {
        if(firstTime) {
            leaderboardView.nameChangeView.SetTitleFirstTime();
        }
        OnChangeName();
    }

    private void FindAndSetPlayerInFriendList() {
        if (leaderboardModel.friendRankings == null) {
            leaderboardModel.pageStart = 0;
            return;
        }

        int networkId = ZPlayerPrefs.GetInt("network_id");
        for (int i = 0; i < leaderboardModel.friendRankings.Length; i++) {
            if (leaderboardModel.friendRankings[i].id == networkId) {
                leaderboardModel.friendRank = i + 1;
                // Moves to the page that holds the player. Example: index 12 with 10 rows gives
                // rank 13 and pageStart 10. If the player is not found, both stay unchanged.
                leaderboardModel.pageStart = i / rowsPerPage * rowsPerPage;
                return;
            }
        }
    }

    private void DisplayFriendRankings() {
        List<Hiscore> hiscorePage = new List<Hiscore>();
        // Takes at most rowsPerPage entries from pageStart. Example: 14 friends with pageStart 10
        // give 4 rows.
        for (int i = 0; i < rowsPerPage && i + leaderboardModel.pageStart < leaderboardModel.friendRankings.Length; i++) {
            hiscorePage.Add(leaderboardModel.friendRankings[i + leaderboardModel.pageStart]);
        }
        leaderboardModel.currentPage = hiscorePage.ToArray();
    }

    public void UpdateName() {
        // Sets the pending flag and then calls CheckPendingUpdate. OnLogin and
        // TitleController.LogoutFacebook use the same pair in the same order.
        PlayerPrefs.SetInt("pending_hiscore", 1);
        ServiceController.instance.CheckPendingUpdate();
    }
    
    public void OnLogin() {
        FBController.instance.Login((bool success) => {
            if(success) {
                PlayerPrefs.SetInt("pending_hiscore", 1);
                ServiceController.instance.CheckPendingUpdate();
                SwitchToFriend();
            }
        });
    }

    public void OnSwitchMode() {
        if(leaderboardModel.gameMode == GameMode.Normal) {
            leaderboardModel.gameMode = GameMode.SuddenDeath;
        } else {
            leaderboardModel.gameMode = GameMode.Normal;
        }
        // Friend rankings belong to the previous mode, so they are cleared, while friend ids are
        // kept. InitializeInformation then returns to the global tab.
        leaderboardModel.friendRankings = null;

        InitializeInformation();
    }
}
