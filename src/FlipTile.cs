/*
 * Flips the tile's parent half a turn around z: PrepareFlip stores the direction, marks the tile
 * as a flipper and levels the parent, and StartFlip then tweens the parent. At 80% of the flip the
 * finishing sound plays. On completion the state is cleared and the arrow child is hidden.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;

public class FlipTile : MonoBehaviour {
    private Transform self;

    internal int	flipDir;
    internal bool	isFlipper;
    
    [SerializeField]
    public float	flipDuration = 2f;
    
    private void Start()
    {
        self = this.GetComponent<Transform>();
    }

    void FlipEnded()
    {
        this.isFlipper = false;
        this.flipDir = 0;
        ResetArrow();
    }
    
    public void PrepareFlip(int flipDirection)
    {
        flipDir = flipDirection;
        isFlipper = true;
        self.parent.rotation = Quaternion.Euler(0f, 0f, 0f);
    }
    
    public void StartFlip()
    {
        AudioManager.PlayClip(AudioManager.AudioClips.Rotation);
        StartCoroutine(DelayFinishedSound());
        // The target is 180 * flipDir, so flipDir 1 gives 180 and -1 gives -180. Without
        // PrepareFlip, flipDir is 0 and the target is no rotation.
        self.parent.DORotate(new Vector3(0f, 0f, 180f * flipDir), flipDuration, RotateMode.Fast).OnComplete(FlipEnded);
    }

    IEnumerator DelayFinishedSound() {
        yield return new WaitForSeconds(flipDuration * 0.8f);
        AudioManager.PlayClip(AudioManager.AudioClips.RotationFinished);
    }
    
    private void ResetArrow()
    {
        Transform arrow = self.GetChild(0);
        arrow.rotation = Quaternion.Euler(0f, 0f, 0f);
        arrow.gameObject.SetActive(false);
    }
}
