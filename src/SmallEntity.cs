/*
 * An abstract base that keeps three disable flags behind virtual properties and empty virtual
 * lifecycle hooks. Subclasses may override them; here the setters only store the value.
 */
using Cinemachine;
using UnityEngine;


public abstract class SmallEntity : CommandsDispatching
{
	protected bool _isDisabled;
	protected bool _isInputDisabled;
	protected bool _overrideDisableStates;

	protected override void Awake()
	{
		base.Awake();
	}

	public virtual void Init()
	{

	}

	protected virtual void OnEnable()
	{
		
	}


	protected virtual void Update()
	{

	}

	public virtual bool IsInputDisabled
	{
		get { return _isInputDisabled; }
		set
		{
			_isInputDisabled = value;
			
		}
	}

	public virtual bool IsDisabled
	{
		get { return _isDisabled; }
		set
		{
			_isDisabled = value;
		}
	}
	public virtual bool OverrideDisableStates
	{
		get { return _overrideDisableStates; }
		set { _overrideDisableStates = value; }
	}

	
}
