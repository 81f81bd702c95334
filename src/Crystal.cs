using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Klasse, die das Verhalten der Kristalle steuert.
/// </summary>
public class Crystal : MonoBehaviour
{
	private Transform marker;
    private Vector3 position;
    private float speed = 0.6f;
	private int direction;
    private Tween tween;
    private bool blockComesFromRight;
    private int offset;

    /// <summary>
    /// Scene with build index 1 pushes the crystal 2 units further past the block edge; all other
    /// scenes use no extra distance.
    /// </summary>
    private void Awake()
    {
        if (SceneManager.GetActiveScene().buildIndex == 1)
        {
            offset = 2;
		} else {
			offset = 0;
		}
    }

    /// <summary>
    /// Starts the endless 180-degree spin, then slides the crystal out from under the given block
    /// along the axis chosen by dir.
    /// </summary>
    public void EnableCrystalFollowMode(Transform block, int dir, bool side)
    {
        blockComesFromRight = side;
		marker = block;
        direction = dir;
        this.transform.DORotate(new Vector3(0, 180, 0), 1, RotateMode.Fast)
            .SetEase(Ease.Linear)
            .SetLoops(-1, LoopType.Restart);
        MoveCrystal();
    }

    /// <summary>
    /// Methode bewegt den Kristall konstangsam unter dem Block hervor
    /// </summary>
    private void MoveCrystal()
    {
        // With speed 0.6 the slide-out takes 1/0.6*0.65, about 1.08 s, and the return in
        // SwingCrystalBack about 0.5 s.
        float duration = (1f/speed)*0.65f;
        float toMove = 0;
		// dir 1 moves along x; -2 moves along z in the same sense as x; any other value moves
		// along z with the side reversed.
		if (direction == 1)
        {
            if(blockComesFromRight)
            {
				// Target is the block centre plus or minus its x scale and the offset, so the
				// crystal ends beyond the block edge on the side opposite where the block came
				// from.
				toMove = marker.position.x - marker.transform.localScale.x - offset;
            } else
            {
                toMove = marker.position.x + marker.transform.localScale.x + offset;
            }
            // The swing back starts only once the slide-out finishes; pausing this tween earlier
            // stops the second move from ever being queued.
            tween = transform.DOMoveX(toMove, duration).SetEase(Ease.OutQuad).OnComplete(() =>
            {
                SwingCrystalBack();
            });
        }
		else
        {
            if (direction == -2)
            {
                if(blockComesFromRight)
                {
                    toMove = marker.position.z - marker.transform.localScale.z - offset;
                } else
                {
                    toMove = marker.position.z + marker.transform.localScale.z + offset;
                }
			} else if(blockComesFromRight)
            {
				toMove = marker.position.z + marker.transform.localScale.z + offset;
			} else
            {
				toMove = marker.position.z - marker.transform.localScale.z - offset;
			}
            tween = transform.DOMoveZ(toMove, duration).SetEase(Ease.OutQuad).OnComplete(() =>
            {
                SwingCrystalBack();
            });
        }
    }

    /// <summary>
    /// Methode bewegt den Kristall nach vorne
    /// </summary>
    private void SwingCrystalBack()
    {
		// Every target here mirrors the one in MoveCrystal, so the crystal ends on the other side of
		// the block centre.
		float duration = 1 / speed * 0.3f;
		float toMove = 0;
		if (direction == 1)
		{
			if (blockComesFromRight)
			{
				toMove = marker.position.x + marker.transform.localScale.x + offset;
			}
			else
			{
				toMove = marker.position.x - marker.transform.localScale.x - offset;
			}
			tween = transform.DOMoveX(toMove, duration).SetEase(Ease.InQuad);
		}
		else
		{
			if (direction == -2)
            {
				if (blockComesFromRight)
				{
					toMove = marker.position.z + marker.transform.localScale.z + offset;
				}
				else
				{
					toMove = marker.position.z - marker.transform.localScale.z - offset;
				}
			} else if (blockComesFromRight)
			{
				toMove = marker.position.z - marker.transform.localScale.z - offset;
			}
			else
			{
				toMove = marker.position.z + marker.transform.localScale.z + offset;
			}
			tween = transform.DOMoveZ(toMove, duration).SetEase(Ease.InQuad);
		}
    }

    /// <summary>
    /// Methode, um den Kristall-nachzieh-Modus zu beenden.
    /// Nach der Wartezeit fällt der Kristall nach unten weg.
    /// </summary>
    public void DisableCrystalFollowMode()
    {
		// Pauses only the latest move tween; the spin tween keeps running until ResetRotation.
		tween.Pause();
        StartCoroutine(DropCrystal());
    }

    /// <summary>
    /// Methode, die den Kristall nach unten weg fallen lässt, wenn er darf
    /// </summary>
    IEnumerator DropCrystal()
    {
        yield return new WaitForSeconds(0.6f);
        // Only layer 10 counts as ground below the crystal.
        int layerMask = 1 << 10;
        // The ray starts 2 units below the crystal and reaches 1 unit further; with no ground hit
        // in that band the crystal falls to y = -120 and is hidden.
        if (!Physics.Raycast(new Vector3(this.transform.position.x, this.transform.position.y-2f, this.transform.position.z), new Vector3(0f, -1f, 0f), 1f, layerMask))
        {
            this.transform.DOMoveY(-120, 1f).SetEase(Ease.InSine).OnComplete(() =>
            {
                ResetRotation();
            });
        }
    }

    /// <summary>
    /// Stops every tween on this transform, including the endless spin, so the zeroed rotation is
    /// not overwritten.
    /// </summary>
    public void ResetRotation()
    {
        this.transform.DOPause();
        this.transform.rotation = Quaternion.Euler(Vector3.zero);
        this.GetComponent<MeshRenderer>().enabled = false;
    }
}
