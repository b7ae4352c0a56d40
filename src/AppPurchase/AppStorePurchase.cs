/*
 * An empty MonoBehaviour in the AppPurchase namespace.
 */
using UnityEngine;

namespace AppPurchase
{
    public class AppStorePurchase : MonoBehaviour
    {
    }
}
