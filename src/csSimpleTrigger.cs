/*
 * A toggle button: a click flips bTrigger, whose setter refreshes the look, then passes the button
 * to its handler and plays a sound. The glow variant shows the state through react instead of
 * alpha.
 */
using UnityEngine;

public class csSimpleTrigger : csSimpleButton
{
    public bool defaultState = false;

    protected bool _bTrigger;
    public bool bEnable = true;
    
    public bool bTrigger {
        get { return _bTrigger; }
        set {
            _bTrigger = value;
            OnTrigger();
        }
    }

    public override void Start()
    {
        base.Start();

        if(defaultState) _bTrigger = true;
    }

    protected virtual void OnTrigger()
    {
        renderer.material.SetFloat("_Alpha", _bTrigger ? 1f : 0.3f);
    }

    protected override void OnDown()
    {
    }

    protected override void OnUp()
    {
    }
 
    protected override void OnClick()
    {
        // Disabled or blocked buttons only play the fail sound and keep their state.
        if(!bEnable || block)
        {
            csSimpleSpotSound.Create("ButtonFail");
            return;
        }

        bTrigger = !bTrigger;

        if(handler)
            handler.OnClick(id, this);

        csSimpleSpotSound.Create(bTrigger?"ButtonAction":"ButtonReset");
    }
}

public class csSimpleTriggerGlow : csSimpleTrigger
{
    protected override void OnTrigger()
    {
        react.on = _bTrigger;
    }
}
