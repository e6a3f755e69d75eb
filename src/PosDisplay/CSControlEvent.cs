/*
 * Holds one late-bound callback object and raises status updates on it by calling its
 * SOStatusUpdate method through reflection with the status number. A failed call drops the object,
 * so firing then does nothing until setDispatchPointer supplies another.
 */
using System;

namespace IXVEVO
{
    class CSControlEvent
    {
        private object m_pDispatch;

        public CSControlEvent(ref object pDispatch) 
        {
            setDispatchPointer(ref pDispatch);
        }

        public void setDispatchPointer(ref object pDispatch)
        {
            if (m_pDispatch == null)
            {
                m_pDispatch = pDispatch;
            }
        }

        public void FireStatusUpdateEvent(int Status)
        {
            if (m_pDispatch != null)
            {
                try
                {
                    m_pDispatch.GetType().InvokeMember(
                        "SOStatusUpdate", System.Reflection.BindingFlags.InvokeMethod,
                        Type.DefaultBinder, m_pDispatch,
                        new object[] { Status });
                }
                catch
                {
                    m_pDispatch = null;
                }
            }
        }
    }
}
