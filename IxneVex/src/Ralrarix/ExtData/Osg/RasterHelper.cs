/*
 * Fills gaps in grids and evens out height grids, working in place on the array it is given. The
 * two fill methods follow one scheme: four sweeps, down and up each column and then along each row
 * both ways, copy the last filled value a few cells into each run of empty cells; an optional
 * inner pass then closes the gaps still left between filled cells, first in columns and then in
 * rows. Smooth runs two steps in order: SmoothOnePass caps climbs in four scan directions through
 * AdjustOneStep, then SmoothByAverage pulls outlying cells toward their 5x5 mean. Every method
 * returns nothing, so each later step sees the edits of the earlier ones.
 */
using Ralrarix.Kernel;
using Ralrarix.ToolLib.Mat;
using System;

namespace Ralrarix.ExtData.Osg
{
    /// <summary>
    /// Grid helpers where an empty pixel is 0 and an empty height is -32767 or less.
    /// </summary>
    class RasterHelper
    {
        /// <summary>
        /// Sets every cell of the grid to value; the loop order has no effect on the result.
        /// </summary>
        public static void InitValue(float[,] resultGrid, float value)
        {
            // The first dimension is treated as y and the second as x; a grid with either length 0
            // is left untouched.
            int yCount = resultGrid.GetLength(0);
            int xCount = resultGrid.GetLength(1);

            for (int j = 0; j < xCount; j++)
            {
                for (int i = 0; i < yCount; i++)
                {
                    resultGrid[i, j] = value;
                }
            }
        }

        /// <summary>
        /// 刚生成的图片的材质只有0/1两种情况。
        /// </summary>
        /// <param name="resultGrid"></param>
        public static void FillEmptyPixels(uint[,] resultGrid, bool fillAllInner)
        {
            // dim1 is the length of the first index and dim0 of the second, so the first two
            // sweeps run along the first index within each column and the last two run along the
            // second index within each row.
            int dim1 = resultGrid.GetLength(0);
            int dim0 = resultGrid.GetLength(1);

            // With maxStep 3 the run resets after the 4th fill, so each pass extends at most 4
            // pixels past an edge.
            int maxStep = 3;
            int outFillCount = 0;

            for (int j = 0; j < dim0; j++)
            {
                uint lastValue = 0;
                // step is not reset when a filled pixel is met, only after the fourth fill, so
                // fills in one line share the budget: after 2 fills, then a pixel of 5, then
                // another gap, only 2 cells take 5 before lastValue drops back to 0.
                int step = 0;
                for (int i = 0; i < dim1; i++)
                {
                    // A written cell does not update lastValue; only pixels that are non-zero when
                    // this sweep reaches them become sources.
                    uint curValue = resultGrid[i, j];
                    //empty of current pixel,
                    if (curValue == 0)
                    {
                        //do fill
                        if (lastValue > 0u)
                        {
                            resultGrid[i, j] = lastValue;
                            step++;
                            outFillCount++;
                            // Example: from 7,0,0,0,0,0,0 this sweep writes 7 into the next four
                            // cells and leaves the last two empty for the other sweeps.
                            if (step > maxStep)
                            {
                                lastValue = 0;
                                step = 0;
                            }
                        }
                    }
                    else
                    {
                        lastValue = curValue;
                    }
                }
            }

            // This pass and the ones after it see the fills from earlier passes, so pass order
            // changes the result.
            for (int j = 0; j < dim0; j++)
            {
                uint lastValue = 0;
                int step = 0;
                // Reverse sweep along the same index, so a gap is now also filled from the cell
                // after it; cells filled by the forward sweep count as sources here.
                for (int i = dim1 - 1; i >= 0; i--)
                {
                    uint curValue = resultGrid[i, j];
                    //empty of current pixel,
                    if (curValue == 0)
                    {
                        //do fill
                        if (lastValue > 0)
                        {
                            resultGrid[i, j] = lastValue;
                            step++;
                            outFillCount++;
                            if (step > maxStep)
                            {
                                lastValue = 0;
                                step = 0;
                            }
                        }
                    }
                    else
                    {
                        lastValue = curValue;
                    }
                }
            }

            // Sweeps along the second index now, so cells still empty after the column sweeps can
            // be reached from their rows.
            for (int i = 0; i < dim1; i++)
            {
                uint lastValue = 0;
                int step = 0;
                for (int j = 0; j < dim0; j++)
                {
                    uint curValue = resultGrid[i, j];
                    //empty of current pixel,
                    if (curValue == 0)
                    {
                        //do fill
                        if (lastValue > 0)
                        {
                            resultGrid[i, j] = lastValue;
                            step++;
                            outFillCount++;
                            if (step > maxStep)
                            {
                                lastValue = 0;
                                step = 0;
                            }
                        }
                    }
                    else
                    {
                        lastValue = curValue;
                    }
                }
            }

            for (int i = 0; i < dim1; i++)
            {
                uint lastValue = 0;
                int step = 0;
                for (int j = dim0 - 1; j >= 0; j--)
                {
                    uint curValue = resultGrid[i, j];
                    //empty of current pixel,
                    if (curValue == 0)
                    {
                        //do fill
                        if (lastValue > 0)
                        {
                            resultGrid[i, j] = lastValue;
                            step++;
                            outFillCount++;
                            if (step > maxStep)
                            {
                                lastValue = 0;
                                step = 0;
                            }
                        }
                    }
                    else
                    {
                        lastValue = curValue;
                    }
                }
            }
            // Optional pass that closes every gap between two filled pixels, with no limit on the
            // gap's length.
            if (fillAllInner)
            {
                // startI is not reset for each line, so a gap can be bridged using a position left
                // over from the previous line.
                int startI = -1;
                for (int j = 0; j < dim0; j++)
                {
                    uint lastValue = 0;
                    for (int i = 0; i < dim1; i++)
                    {
                        uint curValue = resultGrid[i, j];
                        //empty of current pixel,
                        if (curValue > 0)
                        {
                            // Example: a column reading 3,0,0,7 sets startI to 0 at the 3, then at
                            // the 7 (i = 3) writes 3 into cells 1 and 2.
                            if (startI >= 0 && i > startI + 1)
                            {
                                for (int i1 = startI + 1; i1 < i; i1++)
                                {
                                    // The gap takes the value before it, not an interpolation.
                                    resultGrid[i1, j] = lastValue;
                                }
                            }

                            // startI and lastValue move to each filled pixel, so a gap is always
                            // closed from its nearest filled pixel before it.
                            startI = i;
                            lastValue = curValue;
                        }
                    }
                }

                startI = -1;
                // The row pass runs on the grid after the column pass, so it also sees cells that
                // the column pass just filled.
                for (int i = 0; i < dim1; i++)
                {                    
                    uint lastValue = 0;
                    for (int j = 0; j < dim0; j++)
                    {
                        uint curValue = resultGrid[i, j];
                        //empty of current pixel,
                        if (curValue > 0)
                        {
                            if (startI >= 0 && j > startI + 1)
                            {
                                for (int j1 = startI + 1; j1 < j; j1++)
                                {
                                    resultGrid[i, j1] = lastValue;
                                }
                            }

                            lastValue = curValue;
                            startI = j;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same scheme as FillEmptyPixels for heights, where -32767 or less means empty; the inner
        /// pass interpolates instead of copying.
        /// </summary>
        public static void FillEmptyHeights(float[,] resultGrid, bool fillAllInner)
        {
            int dim1 = resultGrid.GetLength(0);
            int dim0 = resultGrid.GetLength(1);

            int maxStep = 3;
            int outFillCount = 0;

            for (int j = 0; j < dim0; j++)
            {
                // -32767 doubles as the empty mark for lastValue, so a source must be strictly
                // above it, while a cell at or below it counts as empty.
                float lastValue = -32767;
                int step = 0;
                for (int i = 0; i < dim1; i++)
                {
                    float curValue = resultGrid[i, j];
                    if (curValue <= -32767)
                    {
                        if (lastValue > -32767)
                        {
                            resultGrid[i, j] = lastValue;
                            step++;
                            outFillCount++;
                            // As with pixels, a run stops after four fills, and step keeps
                            // counting across filled cells in the same line.
                            if (step > maxStep)
                            {
                                lastValue = -32767;
                                step = 0;
                            }
                        }
                    }
                    else
                    {
                        lastValue = curValue;
                    }
                }
            }

            for (int j = 0; j < dim0; j++)
            {
                float lastValue = -32767;
                int step = 0;
                for (int i = dim1 - 1; i >= 0; i--)
                {
                    float curValue = resultGrid[i, j];
                    //empty of current pixel,
                    if (curValue <= -32767)
                    {
                        //do fill
                        if (lastValue > -32767)
                        {
                            resultGrid[i, j] = lastValue;
                            step++;
                            outFillCount++;
                            if (step > maxStep)
                            {
                                lastValue = -32767;
                                step = 0;
                            }
                        }
                    }
                    else
                    {
                        lastValue = curValue;
                    }
                }
            }

            // Row sweeps follow the column sweeps, so heights copied along a column can spread
            // along rows too.
            for (int i = 0; i < dim1; i++)
            {
                float lastValue = -32767;
                int step = 0;
                for (int j = 0; j < dim0; j++)
                {
                    float curValue = resultGrid[i, j];
                    if (curValue <= -32767)
                    {
                        //do fill
                        if (lastValue > -32767)
                        {
                            resultGrid[i, j] = lastValue;
                            step++;
                            outFillCount++;
                            if (step > maxStep)
                            {
                                lastValue = -32767;
                                step = 0;
                            }
                        }
                    }
                    else
                    {
                        lastValue = curValue;
                    }
                }
            }

            for (int i = 0; i < dim1; i++)
            {
                float lastValue = -32767;
                int step = 0;
                for (int j = dim0 - 1; j >= 0; j--)
                {
                    float curValue = resultGrid[i, j];
                    //empty of current pixel,
                    if (curValue <= -32767)
                    {
                        //do fill
                        if (lastValue > -32767)
                        {
                            resultGrid[i, j] = lastValue;
                            step++;
                            outFillCount++;
                            if (step > maxStep)
                            {
                                lastValue = -32767;
                                step = 0;
                            }
                        }
                    }
                    else
                    {
                        lastValue = curValue;
                    }
                }
            }

            // Unlike the pixel version, startI is reset for every line, and only holes shorter
            // than the limit are closed, by blending the heights on both sides.
            if (fillAllInner)
            {
                //最大的可能洞口
                int maxStepCount = Math.Max(32, dim1/32);
                // maxStepCount is at least 32 and grows with the first dimension: 2048 gives 64,
                // while 512 gives 16 and so stays at 32.
                int startI = -1;
                for (int j = 0; j < dim0; j++)
                {
                    float lastValue = -32767;
                    startI = -1;
                    for (int i = 0; i < dim1; i++)
                    {
                        float curValue = resultGrid[i, j];
                        //empty of current pixel,
                        if (curValue > -32767)
                        {
                            // range is the distance between two filled cells, so range <
                            // maxStepCount admits holes of at most maxStepCount - 2 cells; range >
                            // 0 always holds once startI is set.
                            int range = i - startI;
                            //there is a hole exsiting
                            if (startI >= 0 && range > 0 && range < maxStepCount)
                            {
                                // start holds the height after the hole and lastValue the one
                                // before it; holes at or over the limit keep their empty heights.
                                float start = resultGrid[i, j];
                                // The divisor is range + 1, so the ratios stay strictly between 0
                                // and 1: with filled cells at 2 and 5 (range 3), cells 3 and 4 get
                                // ratios 1/4 and 2/4 toward the later height.
                                for (int i1 = startI + 1; i1 < i; i1++)
                                {
                                    //linear fill
                                    float ratio = (float)(i1 - startI) / (range + 1);
                                    float value = MathHelper.Lerp(lastValue, start, ratio);
                                    resultGrid[i1, j] = value;
                                }
                            }

                            // startI moves to each filled cell even after a hole too long to
                            // close, so the next hole is measured from here.
                            startI = i;
                            lastValue = curValue;
                        }
                    }
                }

                startI = -1;
                // Row pass on the result of the column pass, using the same maxStepCount even
                // though rows run along the second dimension.
                for (int i = 0; i < dim1; i++)
                {
                    float lastValue = -32767;
                    startI = -1;
                    for (int j = 0; j < dim0; j++)
                    {
                        float curValue = resultGrid[i, j];
                        //empty of current pixel,
                        if (curValue > -32767)
                        {
                            int range = j - startI;
                            if (startI >= 0 && range > 0 && range < maxStepCount)
                            {
                                float start = resultGrid[i, j];
                                for (int j1 = startI + 1; j1 < j; j1++)
                                {
                                    //linear fill
                                    float ratio = (float)(j1 - startI) / (range + 1);
                                    float value = MathHelper.Lerp(lastValue, start, ratio);
                                    resultGrid[i, j1] = value;
                                }
                            }

                            lastValue = curValue;
                            startI = j;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Caps a climb from cell 0 to cell 1 at minDelta while the scan is rising, or flat after
        /// an empty cell. Descents are never clipped but they set lastDelta negative, and that
        /// suspends capping until the next step.
        /// </summary>
        private static void AdjustOneStep(float[,] resultGrid, int x0, int z0, int x1, int z1, float minDelta, ref float lastDelta)
        {
            // Cells are read after earlier steps of the scan may have clipped them, so a cliff
            // becomes a ramp: with minDelta 1, heights 10,13,13 scanned forward become 10,11,12.
            float before = resultGrid[x0, z0];
            float current = resultGrid[x1, z1];
            if (before > -32767 && current > -32767)
            {
                float delta = current - before;
                //处在上升期间
                if (lastDelta >= 0)
                {
                    //delta-current上升期间，超过0.5
                    if (delta > minDelta)
                    {
                        //node: here lastDelta unchanged
                        resultGrid[x1, z1] = before + minDelta;
                    }
                    //delta-current平滑度小于0.5
                    else
                    {
                        // An unclipped rise stores its delta; a zero or negative delta stored here
                        // sends the next step to the else branch when negative.
                        lastDelta = delta;
                    }
                }
                else
                {
                    // After a fall the step is never clipped, whatever its size, but its delta
                    // decides whether the following step is.
                    lastDelta = delta;
                }
            }
            else
            {
                // An empty cell on either side resets the state to rising, so capping resumes.
                lastDelta = 0;
            }
        }

        /// <summary>
        /// 还是平滑处理修正效果最好
        /// </summary>
        /// <param name="resultGrid"></param>
        /// <param name="gridStep"></param>
        public static void Smooth(float[,] resultGrid, float gridStep)
        {
            // The largest rise allowed per cell before averaging is half the grid step.
            float minSlopeRatio = 0.5f;
            SmoothOnePass(resultGrid, gridStep, minSlopeRatio);
            // Averaging runs after slope capping, on the capped heights.
            SmoothByAverage(resultGrid);
        }

        /// <summary>
        /// 单方向的斜率修正，好多了
        /// </summary>
        /// <param name="resultGrid"></param>
        /// <param name="gridStep"></param>
        /// <param name="minSlopeRatio"></param>
        private static void SmoothOnePass(float[,] resultGrid, float gridStep, float minSlopeRatio = 1)
        {
            // The first index is treated as x and the second as z; AdjustOneStep takes the cell
            // already reached first and the next cell second.
            int xCount = resultGrid.GetLength(0);
            int zCount = resultGrid.GetLength(1);
            // For example, a grid step of 2 with ratio 0.5 caps each step at a rise of 1.
            float minSlope = gridStep * minSlopeRatio;
            // lastDelta is carried from the end of one line into the start of the next; it is
            // reset only between directions.
            float lastDelta = 0;
            //scanline by x, adjust for slope.
            for (int i = 0; i < zCount; i++)
            {
                for (int j = 0; j < xCount - 1; j++)
                {
                    // j -> j+1
                    AdjustOneStep(resultGrid, j, i, j + 1, i, minSlope, ref lastDelta);
                }
            }

            // Scanning back along x caps climbs the other way, so a cliff facing either direction
            // along x has its high side cut down into a ramp.
            lastDelta = 0;
            for (int i = 0; i < zCount; i++)
            {
                for (int j = xCount - 1; j > 0; j--)
                {
                    // j -> j-1
                    AdjustOneStep(resultGrid, j, i, j - 1, i, minSlope, ref lastDelta);
                }
            }

            lastDelta = 0;
            // The z scans run on heights already changed by both x scans.
            for (int j = 0; j < xCount; j++)
            {
                for (int i = 0; i < zCount - 1; i++)
                {
                    // i -> i+1
                    AdjustOneStep(resultGrid, j, i, j, i + 1, minSlope, ref lastDelta);
                }
            }

            lastDelta = 0;
            for (int j = 0; j < xCount; j++)
            {
                for (int i = zCount - 1; i > 0; i--)
                {
                    // i->i-1
                    AdjustOneStep(resultGrid, j, i, j, i - 1, minSlope, ref lastDelta);
                }
            }
        }

        /// <summary>
        /// Replaces a filled cell with its 5x5 mean when it differs by more than 5; border cells
        /// within 2 of an edge are left unchanged.
        /// </summary>
        private static void SmoothByAverage(float[,] resultGrid)
        {

            int xCount = resultGrid.GetLength(0);
            int zCount = resultGrid.GetLength(1);

            // Example: a cell at 20 whose filled neighbourhood averages 12 becomes 12, while a
            // cell at 15 is kept because it lies within 5.
            float maxDelta = 5;
            int range = 2;
            // 25 / 2 gives 12, so at least 12 of the 25 samples must be filled.
            int minCount = (2 * range + 1) * (2 * range + 1) / 2;

            // The loop bounds keep x + dx and z + dz inside the grid; if either dimension is
            // shorter than 5, no cell is changed.
            for (int z = range; z < zCount - range; z++)
            {
                for (int x = range; x < xCount - range; x++)
                {
                    float count = 0;
                    float sum = 0;
                    // Empty cells are skipped and never filled here, and the centre cell counts
                    // toward its own mean.
                    float c = resultGrid[x, z];
                    //pass over empty pixels                    
                    if (c > -32767)
                    {
                        //考虑采样区域中的数据
                        for (int dz = -range; dz <= range; ++dz)
                        {
                            for (int dx = -range; dx <= range; ++dx)
                            {
                                // Writes happen in place, so later cells average values that were
                                // already smoothed.
                                float t = resultGrid[x + dx, z + dz];
                                //pass over empty pixels                    
                                if (t > -32767)
                                {
                                    count++;
                                    sum += t;
                                }
                            }
                        }
                        //只有满足所有数据完整情况下
                        if (count >= minCount)
                        {
                            // count is at least minCount here, so the division never uses a zero
                            // count.
                            var avg = sum / count;
                            if (Math.Abs(c - avg) > maxDelta)
                            {
                                resultGrid[x, z] = avg;
                            }
                        }
                    }
                }
            }
        }
    }
}
