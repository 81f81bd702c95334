using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public static class CoroutineUtil
{
    /// <summary>
    /// Rutina que permite esperar la cantidad de segundos indicados respecto al tiempo del sistema.
    /// 
    /// En caso de estar en pausa el tiempo del juego (Luegos de pausa, Midgame ad) la rutina sí sigue activa.
    /// </summary>
    /// <param name="time">Time.</param>
    public static IEnumerator WaitForRealSeconds( float time )
    {
        float start = Time.realtimeSinceStartup;
        // Real time ignores Time.timeScale; a zero or negative time ends without waiting a frame.
        while (Time.realtimeSinceStartup < start + time)
        {
            yield return null;
        }
    }
}
