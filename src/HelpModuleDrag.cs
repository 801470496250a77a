/*
 * Shows an animated hand hint over the UI, either as a looping pulse at one point or as a looping
 * drag from one point to another. Both are HOTween sequences kept in the one m_sequence field. A
 * left mouse press stops the drag hint, while the pulse ignores clicks until EndScalingSequence is
 * called. World positions from the main camera are mapped into the camera of the object named "UI
 * Camera" so the hint lines up with scene objects.
 */
using System;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;
using UnityEngine.UI;

public class HelpModuleDrag : NonPersistentSingleton<HelpModuleDrag>
{
    [SerializeField] private GameObject m_gameObject;
    [SerializeField] private Sprite m_handDown;
    [SerializeField] private Sprite m_handUp;
    [SerializeField] private Image m_image;

    private Sequence m_sequence;
    /// <summary>
    /// True while the pulse hint runs; it makes Update ignore clicks, so only EndScalingSequence
    /// can end the pulse.
    /// </summary>
    private bool m_scalingSequence = false;

    private bool m_playingDrag = false;

    private Vector3 m_origPos;

    void Start()
    {
        m_gameObject.SetActive(false);
        m_origPos = m_gameObject.transform.position;
    }

    public void ScaleAtPosition(Vector3 pos, bool transfer = true)
    {
        m_scalingSequence = true;
        m_gameObject.SetActive(true);
        m_image.color = new Color(1, 1, 1, 1);
        
        if (transfer)
        {
            pos = TransferCoordinates(pos);
        }

        m_gameObject.transform.position = pos;
        m_gameObject.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        m_sequence = new Sequence();
        // Int32.MaxValue loops keep the pulse repeating for as long as the hint is up, each loop
        // being 0.8 s up to full size and 0.8 s back to half size.
        m_sequence.loops = Int32.MaxValue;
        m_sequence.Append(HOTween.To(transform, 0.8f, "localScale", new Vector3(1, 1, 1)));
        m_sequence.Append(HOTween.To(transform, 0.8f, "localScale", new Vector3(0.5f, 0.5f, 0.5f)));
        m_sequence.Play();
    }
    
    public void DragPoints(Transform start, Transform stop)
    {
        m_gameObject.SetActive(true);
        m_gameObject.transform.position = start.position;
        DebugWrapper.Log("start");
        m_playingDrag = true;
        m_sequence = new Sequence();
        m_sequence.AppendInterval(1f);
        // Only the stop point is mapped into UI camera space; the start position is used exactly
        // as given.
        Vector3 stopVec = TransferCoordinates(stop.position);
        m_sequence.Append(HOTween.To(transform, 0.1f, "localScale", new Vector3(1.4f, 1.4f, 1.4f)));
        m_sequence.Append(HOTween.To(transform, 0.1f, "position", start.position));
        // Append returns the sequence length after the fade, here 1 + 0.1 + 0.1 + 0.4 = 1.6 s, so
        // inserting at time - 0.4 = 1.2 s runs the shrink to full size alongside the fade-in.
        float time = m_sequence.Append(HOTween.To(m_image, 0.4f, "color", new Color(1, 1, 1, 1), false, EaseType.EaseOutQuad, 0f));
        m_sequence.Insert(time - 0.4f, HOTween.To(transform, 0.4f, "localScale", new Vector3(1.0f, 1.0f, 1.0f), false, EaseType.EaseOutQuad, 0f));
        m_sequence.AppendInterval(0.5f);
        m_sequence.Append(HOTween.To(transform, 1.5f, "position", stopVec, false, EaseType.EaseInOutQuad,0f));
        m_sequence.AppendInterval(0.5f);
        // The end pairs its tweens the same way: the fade-out and the growth to 1.4 both start at
        // 4.1 s, so one loop lasts 4.5 s.
        time = m_sequence.Append(HOTween.To(m_image, 0.4f, "color", new Color(1, 1, 1, 0), false, EaseType.EaseInQuad, 0f));
        m_sequence.Insert(time - 0.4f, HOTween.To(transform, 0.4f, "localScale", new Vector3(1.4f, 1.4f, 1.4f), false, EaseType.EaseInQuad, 0f));
        m_sequence.loops = Int32.MaxValue;
        m_sequence.Play();
    }

    private void HandUp()
    {
        m_image.sprite = m_handUp;
    }

    private void HandDown()
    {
        m_image.sprite = m_handDown;
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // A click dismisses the drag hint but never the pulse hint.
            if ((m_scalingSequence == false))
            {
                DebugWrapper.Log("kill");
                if (m_sequence != null)
                {
                    m_sequence.Kill();
                }
                m_gameObject.SetActive(false);
                m_playingDrag = false;
            }
        }
    }

    public void EndScalingSequence()
    {
        if (m_scalingSequence == true)
        {
            // The pulse is paused rather than killed; a later ScaleAtPosition builds a new
            // sequence anyway.
            m_sequence.Pause();
            m_scalingSequence = false;
            m_gameObject.SetActive(false);
        }
    }
    
    private Vector3 TransferCoordinates(Vector3 pos)
    {
        Camera main = Camera.main;
        Camera ui = GameObject.Find("UI Camera").GetComponent<Camera>();

        Vector3 screenPoint = main.WorldToScreenPoint(pos);
        // ScreenToWorldPoint reads the screen point's z, its depth from the main camera, as the
        // distance in front of the UI camera.
        Vector3 worldPoint = ui.ScreenToWorldPoint(screenPoint);

        return worldPoint;
    }

    public bool IsPlaying()
    {
        return m_playingDrag;
    }
}
