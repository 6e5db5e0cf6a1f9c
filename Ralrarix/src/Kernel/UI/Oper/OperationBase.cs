/*
 * Base for operations linked parent to child, where input messages travel down the chain and task
 * state changes travel back up. HandleMessage turns a queued message into a key or mouse message
 * and calls the matching virtual handler. By default each handler forwards to the child and
 * returns false when there is none, so the deepest override that handles the message decides the
 * result. StartTask, CompleteTask, CancelTask and FailTask set the flags and tell the parent. By
 * default the parent resets the child and then makes the same transition itself, so a child's
 * completion propagates up to the root. Drawing goes down through OnDraw, and notifications go up
 * through NotifyFather.
 */
using System.Windows.Input;

namespace Ralrarix.Kernel.UI.Oper
{
    public abstract class OperationBase
    {
        #region Member
        /// <summary>
        /// Set automatically by the SonOper setter. Replacing or clearing a child leaves the old
        /// child's father link in place, which is why the completion, cancel and fail paths check
        /// that the father's SonOper is still this one.
        /// </summary>
        OperationBase _fatherOper;
        OperationBase _sonOper;
        Cursor _cursor;
        private bool _isStarted;
        private bool _isCompleted;
        #endregion

        #region Properties

        public bool IsTaskStarted
        {
            get
            {
                return this._isStarted;
            }
        }

        public bool IsTaskCompleted
        {
            get
            {
                return this._isCompleted;
            }
        }

        public Cursor Cursor
        {
            get
            {
                return this._cursor;
            }
            set
            {
                this._cursor = value;
            }
        }

        public OperationBase SonOper
        {
            get
            {
                return this._sonOper;
            }
            set
            {
                this._sonOper = value;
                if (this._sonOper != null)
                {
                    this._sonOper._fatherOper = this;
                }
            }
        }

        public OperationBase FatherOper
        {
            get
            {
                return this._fatherOper;
            }
            set
            {
                this._fatherOper = value;
            }
        }

        /// <summary>
        /// Recurses to the deepest descendant. For a chain A→B→C, A, B and C all return C; an
        /// operation with no child returns itself.
        /// </summary>
        public OperationBase TopSonOper
        {
            get
            {
                if (_sonOper != null)
                {
                    return _sonOper.TopSonOper;
                }
                return this;
            }
        }

        /// <summary>
        /// Recurses to the root, so for A→B→C every member returns A.
        /// </summary>
        public OperationBase TopfatherOper
        {
            get
            {
                if (_fatherOper != null)
                {
                    return _fatherOper.TopfatherOper;
                }
                return this;
            }
        }
        #region override
        /// <summary>
        /// 消息处理
        /// 消息处理有2种: 专有的处理方式; 通用处理方式；
        /// 2种方式，按顺序均执行，一旦Handler返回True表示中断处理，没有后续的处理；
        /// </summary>
        /// <param name="messageUnit"></param>
        /// <returns></returns>
        public virtual bool HandleMessage(OperMessageCommon messageUnit)
        {
            bool bOk = false;
    
            // A positive KeyCode marks a key message; the key-down flag selects OnKeyDown or
            // OnKeyUp.
            if (messageUnit.KeyCode > 0)
            {
                OperKeyMessage keyMessage = new OperKeyMessage(messageUnit.KeyCode, messageUnit.IsKeyDown, messageUnit.KeyModifiers, messageUnit.KeyParam);
                if (messageUnit.IsKeyDown)
                {
                    bOk = this.OnKeyDown(keyMessage);
                }
                else
                {
                    bOk = this.OnKeyUp(keyMessage);
                }
            }

            // If a message carries both key and mouse data, both handlers run, key first, and the
            // mouse handler's result replaces the key result. Mouse types without a case leave the
            // result unchanged.
            if (messageUnit.MouseMsg != OperMouseMsgType.None)
            {
                OperMouseMessage mouseMessage = new OperMouseMessage(messageUnit.Point, messageUnit.PointDevice, messageUnit.KeyModifiers, messageUnit.MouseParam);
                switch (messageUnit.MouseMsg)
                {
                    case OperMouseMsgType.LButtonDown:
                        bOk = this.OnLButtonDown(mouseMessage);
                        break;
                    case OperMouseMsgType.LButtonUp:
                        bOk = this.OnLButtonUp(mouseMessage);
                        break;
                    case OperMouseMsgType.LButtonDblClick:
                        bOk = this.OnLButtonDblClk(mouseMessage);
                        break;
                    case OperMouseMsgType.RButtonDown:
                        bOk = this.OnRButtonDown(mouseMessage);
                        break;
                    case OperMouseMsgType.RButtonUp:
                        bOk = this.OnRButtonUp(mouseMessage);
                        break;
                    case OperMouseMsgType.RButtonDblClick:
                        bOk = this.OnRButtonDblClk(mouseMessage);
                        break;
                    case OperMouseMsgType.MouseMove:
                        bOk = this.OnMouseMove(mouseMessage);
                        break;
                    case OperMouseMsgType.MouseWheel:
                        bOk = this.OnMouseWheel(mouseMessage);
                        break;
                    default:
                        break;
                }
            }

            return bOk;
        }

        /// <summary>
        /// Overrides should call base so the child chain keeps drawing.
        /// </summary>
        public virtual void OnDraw()
        {
            if (this._sonOper != null)
            {
                _sonOper.OnDraw();
            }
        }

        /// <summary>
        /// 强制重置当前状态；
        /// 默认任务开始时已处于重置状态，因此不需要调用
        /// </summary>
        public virtual void ResetTask()
        {
            // Clears both flags on this operation and every descendant, but not on its ancestors.
            this._isStarted = false;
            this._isCompleted = false;
            if (this._sonOper != null)
            {
                this._sonOper.ResetTask();
            }
        }

        /// <summary>
        /// Start propagates up without the SonOper check. If C starts in A→B→C, B.StartTask and
        /// then A.StartTask run, and all three report IsTaskStarted.
        /// </summary>
        protected virtual void StartTask()
        {
            this._isStarted = true;
            if (this._fatherOper != null)
            {
                this._fatherOper.OnSonOperStartTask();
            }
        }

        /// <summary>
        /// When C completes in A→B→C, B resets C, so C's completed flag goes back to false, and
        /// then B completes. A then resets B and C and completes, so only the root is left with
        /// IsTaskCompleted true.
        /// </summary>
        protected virtual void CompleteTask()
        {
            this._isCompleted = true;
            this._isStarted = false;
            if (this._fatherOper != null && this._fatherOper.SonOper == this)
            {
                this._fatherOper.OnSonOperCompleteTask();
            }
        }

        /// <summary>
        /// Cancelling clears only the started flag and leaves a previous completed flag as it was.
        /// </summary>
        protected virtual void CancelTask()
        {
            this._isStarted = false;
            if (this._fatherOper != null && this._fatherOper.SonOper == this)
            {
                this._fatherOper.OnSonOperCancelTask();
            }
        }

        protected virtual void FailTask()
        {
            this._isStarted = false;
            if (this._fatherOper != null && this._fatherOper.SonOper == this)
            {
                this._fatherOper.OnSonOperFailTask();
            }
        }

        protected virtual void OnSonOperStartTask()
        {
            this.StartTask();
        }

        /// <summary>
        /// The child is reset before the parent's own transition, so by the time the parent's
        /// overrides run, the child already reads as neither started nor completed.
        /// </summary>
        protected virtual void OnSonOperCompleteTask()
        {
            this._sonOper.ResetTask();
            this.CompleteTask();
        }

        protected virtual void OnSonOperCancelTask()
        {
            this._sonOper.ResetTask();
            this.CancelTask();
        }

        protected virtual void OnSonOperFailTask()
        {
            this._sonOper.ResetTask();
            this.FailTask();
        }

        /// <summary>
        /// By default every ancestor forwards the call, so it reaches the root, where it stops; an
        /// override of OnSonOperNotify can intercept it on the way.
        /// </summary>
        protected virtual void NotifyFather()
        {
            if (this._fatherOper != null)
            {
                this._fatherOper.OnSonOperNotify();
            }
        }

        protected virtual void OnSonOperNotify()
        {
            this.NotifyFather();
        }

        /// <summary>
        /// Only reaches the direct father, and the default OnSonOperDraw does nothing, so nothing
        /// happens unless the father overrides it.
        /// </summary>
        protected virtual void NotifyFatherDraw()
        {
            if (this._fatherOper != null)
            {
                this._fatherOper.OnSonOperDraw();
            }
        }

        protected virtual void OnSonOperDraw()
        {
        }

        #region virtual 消息处理
        /// <summary>
        /// Each default handler returns false when there is no child, otherwise it returns the
        /// child's result. An override that returns true without calling base keeps the message
        /// from reaching the child.
        /// </summary>
        protected virtual bool OnKeyDown(OperKeyMessage keyParam)
        {
            return _sonOper != null && _sonOper.OnKeyDown(keyParam);
        }

        protected virtual bool OnKeyUp(OperKeyMessage keyParam)
        {
            return _sonOper != null && _sonOper.OnKeyUp(keyParam);
        }

        protected virtual bool OnLButtonDblClk(OperMouseMessage mouseMessage)
        {
            return _sonOper != null && _sonOper.OnLButtonDblClk(mouseMessage);
        }

        protected virtual bool OnLButtonDown(OperMouseMessage mouseMessage)
        {
            return _sonOper != null && _sonOper.OnLButtonDown(mouseMessage);
        }

        protected virtual bool OnLButtonUp(OperMouseMessage mouseMessage)
        {
            return _sonOper != null && _sonOper.OnLButtonUp(mouseMessage);
        }

        protected virtual bool OnMouseMove(OperMouseMessage mouseMessage)
        {
            return _sonOper != null && _sonOper.OnMouseMove(mouseMessage);
        }

        protected virtual bool OnMouseWheel(OperMouseMessage mouseMessage)
        {
            return _sonOper != null && _sonOper.OnMouseWheel(mouseMessage);
        }

        protected virtual bool OnRButtonDblClk(OperMouseMessage mouseMessage)
        {
            return _sonOper != null && _sonOper.OnRButtonDblClk(mouseMessage);
        }

        protected virtual bool OnRButtonDown(OperMouseMessage mouseMessage)
        {
            return _sonOper != null && _sonOper.OnRButtonDown(mouseMessage);
        }

        protected virtual bool OnRButtonUp(OperMouseMessage mouseMessage)
        {
            return _sonOper != null && _sonOper.OnRButtonUp(mouseMessage);
        }
        #endregion
        #endregion
        #endregion
    }
}
