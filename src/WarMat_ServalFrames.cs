/*
 * Plays a sprite-sheet animation across several materials. The constructor reads its settings from
 * the infos table, trims the material list to the frame count, and builds one UV rectangle per
 * frame. It then starts each material at a staggered frame. Update_PerFrame moves each material to
 * its next frame whenever its own deadline on TickManager.WarTime passes. GetMat hands out the
 * material that most recently wrapped back to frame 0. InitUVs must run before InitCtrlDatas,
 * because UpdateMat reads mUVs.
 */
using System;
using System.Collections;
using UnityEngine;


public class WarMat_ServalFrames : WarMat_Color
{

    private int mFrames;
    private float mInterval;

    private MFList<Vector4> mUVs;
    private MFList<float> mNextTimeList;
    private MFList<int> mAnimIndexList;
    private int mCurAnimIndex;

    private TickManager tickManager;

    public WarMat_ServalFrames(WarMatType warMatType, Color mainColor, Hashtable infos)
                         : base(warMatType, mainColor, infos)
    {
        tickManager = TickManager.Instance;

        float speed = Convert.ToSingle(infos["speed"]);
        // The interval is the reciprocal of speed, so a speed of 10 gives 0.1 WarTime units per
        // frame.
        mInterval = 1.0f / speed;

        mFrames = Convert.ToInt32(infos["frames"]);
        // Keeps at most one material per frame, destroying each surplus Material before dropping
        // it from the list.
        while (mMatList.size > mFrames)
        {
            UnityEngine.Object.Destroy(mMatList[mMatList.size - 1]);
            mMatList.RemoveAt(mMatList.size - 1);
        }

        int size = Convert.ToInt32(infos["size"]);
        int start = Convert.ToInt32(infos["start"]);

        if (infos.ContainsKey("frameSize"))
        {
            int frameSize = Convert.ToInt32(infos["frameSize"]);
            InitUVs(size, frameSize, frameSize, start);
        }
        else
        {
            int frameWidth = Convert.ToInt32(infos["frameWidth"]);
            int frameHeight = Convert.ToInt32(infos["frameHeight"]);
            InitUVs(size, frameWidth, frameHeight, start);
        }

        InitCtrlDatas();

        // One full cycle through every frame, for example 8 frames at 0.1 gives 0.8.
        mAnimTime = mFrames * mInterval;
    }

    /// <summary>
    /// Cells are read row by row from the top-left of a square texture. For texSize 512, frameWidth
    /// 128 and i = 5: horCount = 4, x = 1 * 0.25, y = 1 - 2 * 0.25 = 0.5.
    /// </summary>
    private void InitUVs(int texSize, int frameWidth, int frameHeight, int start)
    {
        mUVs = new MFList<Vector4>();

        int horCount = texSize / frameWidth;

        float uvWidth = (float)(frameWidth) / (float)texSize;
        float uvHeight = (float)(frameHeight) / (float)texSize;

        for (int i = start, len = start + mFrames; i < len; ++i)
        {
            Vector4 uv = new Vector4(
                (i % horCount) * uvWidth,
                1.0f - (i / horCount + 1) * uvHeight,
                uvWidth,
                uvHeight
             );
            mUVs.Add(uv);
        }
    }

    private void InitCtrlDatas()
    {

        mAnimIndexList = new MFList<int>();
        mNextTimeList = new MFList<float>();

        float nextTime = tickManager.WarTime + mInterval;
        int start = 0;

        // Spreads the starting frames evenly. With 8 frames and 3 materials, offset is 2, so the
        // materials start at 0, 2 and 4.
        int offset = mFrames / mMatList.size;

        for (int i = 0; i < mMatList.size; ++i)
        {
            mAnimIndexList.Add(start);
            mNextTimeList.Add(nextTime);
            UpdateMat(i);
            start += offset;
        }
    }

    private void UpdateMat(int matIndex)
    {
        // The Vector4 holds the cell's UV offset in x and y and its size in z and w.
        mMatList[matIndex].SetVector(WarMat.mRangePropertyId, mUVs[mAnimIndexList[matIndex]]);
    }


    public override void Update_PerFrame()
    {
        for (int i = 0; i < mMatList.size; ++i)
        {
            if (mNextTimeList[i] <= tickManager.WarTime)
            {
                // The next deadline is measured from now, not from the missed one, so a late tick
                // delays later frames instead of skipping several at once.
                mNextTimeList[i] = tickManager.WarTime + mInterval;

                mAnimIndexList[i]++;
                if (mAnimIndexList[i] >= mFrames)
                {
                    mAnimIndexList[i] = 0;
                    // Records which material last wrapped, so GetMat returns it.
                    mCurAnimIndex = i;
                }

                UpdateMat(i);
            }
        }
    }



    public override Material GetMat()
    {
        return mMatList[mCurAnimIndex];
    }






}
