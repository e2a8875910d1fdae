/*
 * Extends the thread-safe Bitmap queue with IsEqualTo. It snapshots both queues and returns false
 * when their counts differ. Otherwise it compares the bitmaps position by position with each
 * pair's IsEqualTo and stops at the first mismatch.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using Valvabex.Generics.Imaging.Interfaces;
using Valvabex.Generics.Collections;

#region Using

using Valvabex.Generics;

#endregion

namespace Valvabex.Generics.Imaging.Interfaces
{
    public class Bitmaps : ThreadSafeQueue<Bitmap>
    {
        public virtual bool IsEqualTo(Bitmaps ComparedWith)
        {
            var lBMPs1 = ToArray();
            var lBMPs2 = ComparedWith.ToArray();

            if (lBMPs1.Length != lBMPs2.Length)
            {
                return false;
            }

            for (int i = 0; i < lBMPs1.Length; i++)
            {
                if (!lBMPs1[i].IsEqualTo(lBMPs2[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
