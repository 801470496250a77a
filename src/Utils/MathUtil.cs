/*
 * Provides small static helpers: swapping two floats, the signed angle from an object's up
 * direction to a target, and the hard-currency price still owed after a partial soft-currency
 * payment with a blueprint discount applied.
 */
using UnityEngine;

namespace Utils
{
    public class MathUtil
    {
        public static void Swap(ref float a, ref float b)
        {
            float c = a;
            a       = b;
            b       = c;
        }

        public static float RelativeAngle(GameObject gCurrent, GameObject gTarget)
        {
            Vector2 a = (Vector2)gCurrent.transform.up;
            Vector2 b = (Vector2)(gTarget.transform.position - gCurrent.transform.position);

            // atan2(cross, dot) gives the signed angle in degrees, counterclockwise positive. For
            // example, with up (0,1) and a target to the right at (1,0), cross is -1 and dot is 0,
            // giving -90.
            return Mathf.Atan2((a.x * b.y) - (b.x * a.y), (a.x * b.x) + (a.y * b.y)) % (2*Mathf.PI) * Mathf.Rad2Deg;
        }

        public static int ShipPriceSoftToHardWithDiscount(Data.Blueprint bp, long softAmount, long softCost, long hardCost)
        {
            float discount              = 1f;
            discount                    -= Settings.Instance.GetBPDiscount(bp.requiredLevel);
            
            long notDiscountedSoftCost  = softCost;
            float hardCostf             = hardCost*discount;
            
            // For example, softCost 1000, softAmount 250, hardCost 40 and discount 0.25 give 30 *
            // 0.75 = 22.5, which is rounded up to 23.
            float finalHCPart           = 1f - (float)softAmount/notDiscountedSoftCost;
            int lastCost                = Mathf.CeilToInt(hardCostf*finalHCPart);

            return lastCost;
        }
    }
}
