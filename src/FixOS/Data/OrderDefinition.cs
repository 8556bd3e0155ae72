/*
 * Order asset whose Data returns DefaultOrders.Create for the chosen kind while the default flag
 * is set, and the Inspector-edited order otherwise.
 */
using UnityEngine;

namespace FixOS.Data
{
    [CreateAssetMenu(fileName = "Order", menuName = "FixOS/Order")]
    public class OrderDefinition : ScriptableObject
    {
        [SerializeField] private bool _useDefaultOrder = true;
        [SerializeField] private OrderKind _defaultOrderKind;
        [SerializeField] private OrderData _data = new OrderData();

        public OrderData Data => _useDefaultOrder
            ? DefaultOrders.Create(_defaultOrderKind)
            : _data;
    }
}
