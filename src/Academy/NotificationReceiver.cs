/*
 * Queues non-empty strings and shows them one at a time, each holding for one second. The
 * component is enabled only while the queue has entries. Setting show_enable to false pauses
 * Update without dropping the queue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Academy
{
    public class NotificationReceiver : MonoBehaviour
    {
        /// <summary>
        /// Write-only. While false, Update returns early, leaving the queue and the enabled state
        /// as they are.
        /// </summary>
        public bool show_enable
        {
            set { show_enable_ = value; }
        }

        private bool show_notification_ = false;
        private Queue<string> notification_queue_ = new Queue<string>();
        private bool show_enable_ = true;

        private void SetNotificationData(string data)
        {
            if (!string.IsNullOrEmpty(data))
            {
                // Enabling the component resumes Update polling, which turns itself off again once
                // the queue is empty.
                notification_queue_.Enqueue(data);
                this.enabled = true;
            }
        }

        private void Show()
        {
            show_notification_ = true;
            // show_notification_ stays true until ShowInner's one-second wait ends, which blocks
            // the next dequeue.
            StartCoroutine(ShowInner(notification_queue_.Dequeue()));
        }

        private IEnumerator ShowInner(string data)
        {
            yield return new WaitForSeconds(1.0f);
            show_notification_ = false;
        }

        void Awake()
        {
            this.enabled = false;
        }

        void Update()
        {
            if (!show_enable_ || show_notification_)
            {
                return;
            }

            if (notification_queue_.Count == 0)
            {
                this.enabled = false;
                return;
            }
            Show();
        }
    }
}
