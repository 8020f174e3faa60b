/*
 * Names the special game events the client tells apart; None is the enum's default value.
 */
namespace CYTEVIO.Client.Shared.Enums
{
    public enum SpecialEvents
    {
        None,
        PlayerReceivesBonusPoints,
        PlayerGivesCorrectAnswer,
        Bingo,
        FalseBingo,
        JokerPlayed,
        Wiggle,
        Fabulous
    }
}
