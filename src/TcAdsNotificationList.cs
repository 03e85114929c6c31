using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using TwinCAT.Ads;

namespace Privalix.Forms
{
    /// <summary>
    /// Class TcAdsNotificationList to manage notifications in a list.
    /// </summary>
    public class TcAdsNotificationList
    {
        /// <summary>
        /// Add accepts duplicates. Remove takes out only the first equal entry, and does nothing if
        /// the item is absent.
        /// </summary>
        private List<TcAdsNotificationItem> plcNotificationList;
        /// <summary>
        /// Constructor of the class. Creates a new instance of TcAdsNotificationList.
        /// </summary>
        public TcAdsNotificationList()
        {
            plcNotificationList = new List<TcAdsNotificationItem>();
        }

        /// <summary> Method to add a new notification item to the list.
        /// </summary>
        /// <param name="notificationItem">The notification item to add</param>
        public void Add(TcAdsNotificationItem notificationItem)
        {
            plcNotificationList.Add(notificationItem);
        }

        /// <summary> Method to remove an existing notification item to the list.
        /// </summary>
        /// <param name="notificationItem">The notification Item to remove</param>
        public void Remove(TcAdsNotificationItem notificationItem)
        {
            plcNotificationList.Remove(notificationItem);
        }

        /// <summary>
        /// Removes all items of the list.
        /// </summary>
        public void Clear()
        {
            plcNotificationList.Clear();
        }

        /// <summary>
        /// Gets the notification item list.
        /// </summary>
        [Category("TcAds")]
        [Description("Gets the item list of PLC notifications.")]
        public List<TcAdsNotificationItem> PlcNotificationItemList
        {
            // The live list is returned, so callers can change it without going through Add and
            // Remove.
            get { return plcNotificationList; }
        }

        /// <summary>
        /// Gets the number of actual elements contained in the list.
        /// </summary>
        [Category("TcAds")]
        [Description("Gets the number of elements actually contained in the notification list.")]
        public int Count
        {
            get { return plcNotificationList.Count; }
        }
    }
}
