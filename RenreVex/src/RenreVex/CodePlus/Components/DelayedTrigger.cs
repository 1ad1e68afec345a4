/*
 * Delays a callback with a one-shot timer. Trigger starts or restarts the countdown depending on
 * Mode. When the countdown runs out, TimerElapsed rearms the first-trigger flag and calls
 * TriggeredHandler. In ResetOnEachTrigger mode a burst of calls fires the handler once, delay
 * milliseconds after the last call. In FirstTriggerStart mode the countdown starts at the first
 * call, and later calls are ignored until it fires.
 */
using System;
using System.Timers;
using Timer = System.Timers.Timer;

namespace RenreVex.CodePlus.Components
{
    /// <summary>
    /// 带有延迟的触发器
    /// </summary>
    public class DelayedTrigger : IDisposable
    {
        private Timer timer;
        private bool isFirstTrigger;

        /// <summary>
        /// 触发模式
        /// </summary>
        public TriggerMode Mode { get; set; }

        /// <summary>
        /// 触发时执行的方法
        /// </summary>
        public Action TriggeredHandler { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="delay">延时时间（毫秒）</param>
        /// <param name="handler">触发时执行的方法</param>
        /// <param name="mode">触发模式</param>
        public DelayedTrigger(double delay, Action handler, TriggerMode mode = TriggerMode.ResetOnEachTrigger)
        {
            timer = new Timer(delay);
            // AutoReset false makes each Start produce a single Elapsed, which both modes rely on.
            timer.AutoReset = false;
            timer.Elapsed += TimerElapsed;
            this.TriggeredHandler = handler;
            isFirstTrigger = true;
            this.Mode = mode;
        }

        /// <summary>
        /// 触发（开启延时）
        /// </summary>
        public void Trigger()
        {
            if (Mode == TriggerMode.FirstTriggerStart && isFirstTrigger)
            {
                timer.Start();
                isFirstTrigger = false;
            }
            else if (Mode == TriggerMode.ResetOnEachTrigger)
            {
                // Stopping before Start restarts the full interval: with a 500 ms delay, triggers
                // at 0 and 300 ms fire once, at about 800 ms.
                timer.Stop();
                timer.Start();
            }
        }

        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            // The flag is reset before the handler runs, so in FirstTriggerStart mode a Trigger
            // made from inside the handler starts a new countdown.
            isFirstTrigger = true;
            TriggeredHandler.Invoke();
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            timer.Elapsed -= TimerElapsed;
            timer.Stop();
            timer.Dispose();
            TriggeredHandler = null;
        }

        /// <summary>
        /// 触发模式
        /// </summary>
        public enum TriggerMode
        {
            /// <summary>
            /// 第一次触发时开始冷却
            /// </summary>
            FirstTriggerStart,

            /// <summary>
            /// 每次触发都重置冷却时间
            /// </summary>
            ResetOnEachTrigger
        }
    }
}
