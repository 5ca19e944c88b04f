using UnityEngine;

/// <summary>
/// Builds and reads seed texts in the format of LevelGenerationManager.UpdateEditorSeedValues:
/// final seed, 'A', minPartToBoss, 'B', maxPartsOnLevel, 'R', roomsOnLevel, as in "42A5B10R20".
/// </summary>
public static class SeedGenerator
{
    public static string LastGeneratedBuiltSeed;
    public static int lastGenerated_finalSeed;

    /// <summary>
    /// A new seed text around a random final seed in 0 to 99999.
    /// </summary>
    public static string RandomizeAllSeed()
    {
        lastGenerated_finalSeed = Random.Range(0, 100000);
        return RandomizeSeedWithoutFinal();
    }

    /// <summary>
    /// A seed text around lastGenerated_finalSeed. Its other values are drawn from that seed, so a
    /// base seed always builds the same text: 6 to 10 parts and 5 to 15 rooms more than parts, which
    /// keeps the rooms under the cap of 30 and the parts within the room numbers 1 to rooms - 2.
    /// </summary>
    public static string RandomizeSeedWithoutFinal()
    {
        Random.InitState(lastGenerated_finalSeed);
        int maxPartsOnLevel = Random.Range(KeywordsDictionary.NUM_MIN_PARTS_TO_BOSS + 1, 11);
        int roomsOnLevel = maxPartsOnLevel + Random.Range(5, 16);
        LastGeneratedBuiltSeed = string.Format("{0}{1}{2}{3}{4}{5}{6}", lastGenerated_finalSeed, 'A', KeywordsDictionary.NUM_MIN_PARTS_TO_BOSS, 'B', maxPartsOnLevel, 'R', roomsOnLevel);
        return LastGeneratedBuiltSeed;
    }

    public static void GetValuesFromBuiltSeed(string builtSeed, out int finalSeed, out int minPartToBoss, out int maxPartsOnLevel, out int roomsOnLevel)
    {
        string[] values = builtSeed.Split('A', 'B', 'R');
        finalSeed = int.Parse(values[0]);
        minPartToBoss = int.Parse(values[1]);
        maxPartsOnLevel = int.Parse(values[2]);
        roomsOnLevel = int.Parse(values[3]);
    }
}
