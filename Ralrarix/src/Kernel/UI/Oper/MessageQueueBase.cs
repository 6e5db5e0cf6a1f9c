/*
 * Keeps a short, lock-guarded list of pending input messages that producers fill through
 * PushMouseMessage and PushKeyMessage and a consumer drains through GetNextMessage. Consecutive
 * mouse moves collapse into one entry whose point is updated. Any other mouse message first drops
 * a backlog of two or more entries, and a key-up clears the list entirely, so the queue favours
 * the latest input. A flag records whether a button is pressed and not yet released. A lone
 * key-down for a navigation key stays queued, so GetNextMessage returns it again on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralrarix.Kernel.UI.Oper
{
    public class MessageQueueBase
    {
        #region attribute
        /// <summary>
        /// Becomes true on a left or right button down and false on a button up; double-click
        /// messages leave it unchanged.
        /// </summary>
        private bool _hasButtonDown = false;
        private List<OperMessageCommon> _messages = new List<OperMessageCommon>();
        /// <summary>
        /// Holds Key values cast to int so they compare directly with OperMessageCommon.KeyCode.
        /// </summary>
        private System.Collections.Generic.HashSet<int> _navigaeKeys = new System.Collections.Generic.HashSet<int>();
        #endregion

        public MessageQueueBase()
        {
            this.InitNavigateKeys();
        }

        private void InitNavigateKeys()
        {
            _navigaeKeys.Add((int)System.Windows.Input.Key.Subtract);
            _navigaeKeys.Add((int)System.Windows.Input.Key.Up);
            _navigaeKeys.Add((int)System.Windows.Input.Key.Down);
            _navigaeKeys.Add((int)System.Windows.Input.Key.Left);
            _navigaeKeys.Add((int)System.Windows.Input.Key.Right);
            _navigaeKeys.Add((int)System.Windows.Input.Key.PageUp);//PgUp
            _navigaeKeys.Add((int)System.Windows.Input.Key.PageDown);//PgDn
            _navigaeKeys.Add((int)System.Windows.Input.Key.N);
            _navigaeKeys.Add((int)System.Windows.Input.Key.M);
        }

        public int Count
        {
            get
            {
                return _messages.Count;
            }
        }

        #region public method
        /// <summary>
        /// 消息入栈
        /// </summary>
        /// <param name="msgType">消息类型</param>
        /// <param name="nFlags">额外的参数</param>
        /// <param name="pt">消息发生点的坐标</param>
        public void PushMouseMessage(OperMouseMsgType msgType, int nFlags, System.Windows.Point pt)
        {
            // The list itself is the lock object, so pushes and GetNextMessage exclude each other.
            lock (_messages)
            {
                // 记录自上次OnMouseMove调用以来按钮是否有过 “按下-->放开” 的动作
                if (msgType == OperMouseMsgType.LButtonDown || msgType == OperMouseMsgType.RButtonDown)
                {
                    _hasButtonDown = true;
                }
                else if (msgType == OperMouseMsgType.LButtonUp || msgType == OperMouseMsgType.RButtonUp)
                {
                    _hasButtonDown = false;
                }

                // 进一步分析要入消息队列的消息
                OperMessageCommon messageItem;
                if (msgType == OperMouseMsgType.MouseMove)
                {
                    // If the newest entry is already a move, only its point is updated. For
                    // example, [Move(1,1)] plus Move(5,5) stays one entry at (5,5), keeping the
                    // HasButtonDown value it was first queued with.
                    var lastMessage = this.GetLastMessage();
                    if (lastMessage != null && lastMessage.MouseMsg == msgType)
                    {
                        lastMessage.Point = pt;
                        return;
                    }
                }
                else
                {
                    // With exactly one entry waiting, that entry is kept. For example, [Move] plus
                    // LButtonDown gives [Move, LButtonDown], but [KeyDown, Move] plus LButtonDown
                    // gives [LButtonDown].
                    if (_messages.Count > 1) _messages.Clear();
                }

                messageItem = OperMessageCommon.CreateMouse(msgType, nFlags, pt);
                // Snapshots the flag after this message updated it, so an LButtonDown entry
                // carries true and an LButtonUp entry carries false.
                messageItem.HasButtonDown = _hasButtonDown;
                _messages.Add(messageItem);
            }
        }

        /// <summary>
        /// 消息入栈
        /// </summary>
        /// <param name="isKeyDown">按键-是否是 “按下”</param>
        /// <param name="keyCode">键码</param>
        public void PushKeyMessage(bool isKeyDown, System.Windows.Input.Key keyCode, uint uKeyParam)
        {
            lock (_messages)
            {
                var lastMessage = this.GetLastMessage();
                // A repeat of the newest entry's key and direction is dropped, such as the
                // repeated KeyDown events WPF raises while a key is held.
                if (lastMessage != null && lastMessage.KeyCode == (int)keyCode && lastMessage.IsKeyDown == isKeyDown)
                {
                    return;
                }

                // A key-up wipes everything queued before it, which also ends a lone navigation
                // key-down that GetNextMessage keeps returning.
                if (!isKeyDown)
                {
                    _messages.Clear();
                }
                _messages.Add(OperMessageCommon.CreateKey(isKeyDown, (int)keyCode, (int)uKeyParam));
            }
        }

        /// <summary>
        /// 取出消息
        /// </summary>
        public OperMessageCommon GetNextMessage()
        {
            lock (_messages)
            {
                if (this._messages.Count > 0)
                {
                    var item = _messages[0];
                    // 键盘消息的特殊操作
                    if (_messages.Count == 1 && item.IsKeyDown && _navigaeKeys.Contains(item.KeyCode))
                    {
                        return item;
                    }

                    _messages.RemoveAt(0);
                    return item;
                }

                return null;
            }
        }
        #endregion

        #region private method
        /// <summary>
        /// 当前消息队列中，最后一条记录
        /// </summary>
        private OperMessageCommon GetLastMessage()
        {
            // Callers hold the lock on _messages before calling, since this reads the list without
            // locking.
            if (_messages.Count > 0)
            {
                return _messages[_messages.Count - 1];
            }

            return null;
        }

        /// <summary>
        /// 是否只有MouseMove消息
        /// </summary>
        public bool IsOnlyMouseMove()
        {
            // Returns true for an empty list. A button held down returns false even when only
            // moves are queued.
            if (_hasButtonDown)
            {
                return false;
            }

            for (int i = 0; i < _messages.Count; i++)
            {
                if (_messages[i].MouseMsg != OperMouseMsgType.MouseMove) return false;
            }

            return true;
        }

        #endregion

        public bool HasButtonDown
        {
            get
            {
                return _hasButtonDown;
            }
        }
    }
}
