/*
 * Serves pseudo-random integers in 0 to 999 from a replaceable seed list, so code sharing the same
 * list and reset point gets the same sequence.
 */
using UnityEngine;

public class MyRandom
{
    private const int DEFAULT_SEED_SIZE=100;
    private static MFList<int> mRandomSeeds=new MFList<int>();
    private static int mRandomSeedsIndex=0;

    public static MFList<int> CreateRandomSeeds()
    {
        MFList<int> result=new MFList<int>();

        for(int i=0;i<DEFAULT_SEED_SIZE;i++)
        {
            result.Add(Mathf.FloorToInt(UnityEngine.Random.Range(0f,1000f)));
        }

        return result;
    }

    public static void UpdateRandomSeeds(MFList<int> newSeeds)
    {
        if(newSeeds!=null)
        {
            mRandomSeeds=newSeeds;
            mRandomSeedsIndex=0;
        }
    }

    public static void ResetRandomSeedsStatus()
    {
        mRandomSeedsIndex=0;
    }

    /// <summary>
    /// The index advances before reading, so after a reset the first value comes from index 1 and
    /// index 0 is reached only after wrapping. An empty list is first refilled with 100 values.
    /// </summary>
    public static int GetValue()
    {
        if(mRandomSeeds.size<=0)
        {
            mRandomSeeds=CreateRandomSeeds();
        }

        mRandomSeedsIndex++;
        if(mRandomSeedsIndex>=mRandomSeeds.size)
        {
            mRandomSeedsIndex=0;
        }

        return mRandomSeeds[mRandomSeedsIndex];
    }

    public static bool GetBoolean()
    {
        return GetValue()>=500;
    }

    /// <summary>
    /// Both bounds are inclusive: min 3, max 5 gives totalOffset 3, and a value of 742 returns 3 +
    /// 742 % 3 = 4.
    /// </summary>
    public static int Range(int min,int max)
    {
        if(max<=min)
        {
            return min;
        }

        int randomValue=GetValue();
        int totalOffset=max-min+1;

        return min+randomValue%totalOffset;
    }
}
