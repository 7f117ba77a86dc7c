/*
 * Defines the base for map input modes. A mode sets its Mode value and receives map clicks, drags,
 * scrolls and per-frame steps through empty virtual hooks, while each subclass must write its own
 * click handling and teardown.
 */
using UnityEngine;

namespace XiaWorld {
    public abstract class UILogicModeBase
    {
        public g_emUILogicMode Mode { get ; protected set; }
        public string icon;

        public abstract void OnClickMap(Vector3 v, int key,int bnt);

        public virtual void OnModeEnter(params object[] objs)
        {
            
        }
        public virtual void OnModeStep(int key,float dt)
        {

        }
        public virtual void OnModeLeave()
        {
            
        }
        public abstract void OnDestroy();      
        public virtual void OnDragBegin(Vector3 pos, int key,int bnt)
        {

        }
        public virtual void OnDraging(Vector3 pos, int key,int bnt)
        {

        }
        public virtual void OnDragEnd(Vector3 pos, int key,int bnt)
        {

        }
        public virtual void OnScroll(Vector2 offset)
        {

        }
        public virtual void OnUpdate(int key,float dt)
        {

        }
        //检测是否需要切换回级联模式，可重写实现自身对模式切换的控制
        public virtual bool TurnBack()
        {
            // By default a mode always allows switching back.
            return true;
        }
    }

}
