/*
 * Music object with no behaviour beyond AudioObjBase; the type alone lets the managers tell music
 * from sound effects.
 */
using UnityEngine;

public class AudioObjMusic : AudioObjBase
{
}
