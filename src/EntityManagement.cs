/*
 * Serializable holder for the characters manager, whose initialisation it forwards.
 */
using UnityEngine;

[System.Serializable]
public class EntityManagement
{
    public EntityManagement_Characters Characters;
	public EntityManagement()
	{

	}

    public void Init()
    {
        Characters.Init();
    }

    

}
