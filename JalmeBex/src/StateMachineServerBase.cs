/*
 * Base for server-side state machines: it holds the connection status and substatus with the time
 * each last changed, the cancellation token, an Enable flag and the RealServer object. Its virtual
 * steps do nothing and report success until a subclass overrides them.
 */
using HslCommunication;
using HslCommunication.ModBus;
using Newtonsoft.Json.Linq;
using Opc.Ua;
using System;
using System.Threading;

namespace JalmeBex
{
    /// <summary>
    /// 为DEVICE/SERVER驱动而生
    /// </summary>
    public class StateMachineServerBase
    {
        public IxbeVex.RealServerBase RealServer = null;



      
        
        public CancellationToken m_token;

        public long m_lastStatusTicks;
        public long m_lastSubStatusTicks;

        public IxbeVex.ENUM_STATUS_CONN m_status;
        public IxbeVex.ENUM_SUBSTATUS_CONN m_substatus;

        public bool Enable { get; set; }
        public IxbeVex.ENUM_STATUS_CONN Status { 
            get { return m_status; }
            set {
                // The tick stamp moves only on a real change, so assigning the same status again
                // keeps the time of entry; ticks come from local DateTime.Now, in 100 ns units.
                if(value!=m_status)
                {
                    m_lastStatusTicks = DateTime.Now.Ticks;
                }
                m_status = value; 
            } 
        }
        public IxbeVex.ENUM_SUBSTATUS_CONN Substatus { 
            get { return m_substatus; }
            set {
                if (value!=m_substatus)
                {
                    m_lastSubStatusTicks = DateTime.Now.Ticks; 
                }
                m_substatus = value;
            } 
        }


        /// <summary>
        /// Null here; subclasses that own a box return it.
        /// </summary>
        public virtual IxbeVex.MyBox GetBox()
        {
            return null;
        }

        public virtual void task_work(CancellationToken token, StateMachineServerBase statemachine, IxbeVex.MyServerBase server)
        {


        }


        public virtual bool Init(IxbeVex.MyServerBase server, CancellationToken token)
        {
            return true;
        }

        public virtual bool Run()
        {
            return true;
        }

        public virtual bool RunWork()
        {
            return true;
        }


        public virtual bool UpdateOutValue_Server() { return true; }


    }
}
