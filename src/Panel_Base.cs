/// <summary>
/// Base for UI panels, with empty virtual show, hide and per-frame update hooks.
/// </summary>
public abstract class Panel_Base
{
    protected Panel_Base()
    {
    }

    public virtual void OnShow(object[] objs = null)
    {
    }

    public virtual void OnHide()
    {
    }

    public virtual void OnUpdate(float dt)
    {
    }
}
