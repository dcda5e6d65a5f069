/*
 * Club mini-game that callers advance with UpdateGame, exposing remaining match time and a timeout
 * event.
 */
namespace ProjectSchoolNs.ClubNs
{
    public interface IInteractableClubMiniGame : IClubMiniGame
    {
        event System.Action OnMatchTimeupEvent;
        float MatchTimeLeft { get; }
        void UpdateGame();
    }
}
