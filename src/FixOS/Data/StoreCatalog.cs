/*
 * Static store listing of four upgrades. Each upgrade's name, price and effect text comes from a
 * switch on its type.
 */
using System.Collections.Generic;

namespace FixOS.Data
{
    public static class StoreCatalog
    {
        /// <summary>
        /// Items returns upgrades in this array's order.
        /// </summary>
        private static readonly UpgradeType[] _items =
        {
            UpgradeType.SSD,
            UpgradeType.RAM,
            UpgradeType.LinkPro,
            UpgradeType.Planner
        };

        public static IReadOnlyList<UpgradeType> Items => _items;

        public static string Name(UpgradeType upgrade)
        {
            switch (upgrade)
            {
                case UpgradeType.SSD:
                    return "SSD";
                case UpgradeType.RAM:
                    return "Модуль RAM";
                case UpgradeType.LinkPro:
                    return "FixLink Pro";
                case UpgradeType.Planner:
                    return "Планировщик";
                default:
                    return "";
            }
        }

        /// <summary>
        /// An upgrade missing from these switches costs 0 and has an empty name and effect. A new
        /// upgrade therefore needs an entry in the array and in all three switches.
        /// </summary>
        public static int Price(UpgradeType upgrade)
        {
            switch (upgrade)
            {
                case UpgradeType.SSD:
                    return 100;
                case UpgradeType.RAM:
                    return 250;
                case UpgradeType.LinkPro:
                    return 320;
                case UpgradeType.Planner:
                    return 180;
                default:
                    return 0;
            }
        }

        public static string Effect(UpgradeType upgrade)
        {
            switch (upgrade)
            {
                case UpgradeType.SSD:
                    // The effect texts carry explicit newlines that set where the description
                    // breaks.
                    return "Анализ файлов: 1,5 → 0,5 секунды.";
                case UpgradeType.RAM:
                    return "Проверка всех файлов заказа\nодной кнопкой.";
                case UpgradeType.LinkPro:
                    return "Сравнение адреса ссылки\nс доменом настоящего сервиса.";
                case UpgradeType.Planner:
                    return "Дополнительное уведомление\nза 2 минуты до срока.";
                default:
                    return "";
            }
        }
    }
}
