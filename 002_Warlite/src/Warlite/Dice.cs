/*
 * Turns a target score into 7 minus it, e.g. 4 gives 3.
 */
namespace Warlite;

public static class Dice
{
    public static int ScoreToMultiplier(int score) => 7 - score;
}
