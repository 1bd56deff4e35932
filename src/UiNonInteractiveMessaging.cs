/*
 * Stacks timed on-screen messages, newest at y = 0 and older ones pushed up by MessageSpacing. The
 * queue holds messages oldest first and is capped at a tunable maximum; the oldest is evicted
 * first. Each message runs its own timer and calls OnMessageExpired when done.
 */
using UnityEngine;
using System.Collections.Generic;

public class UiNonInteractiveMessaging : MonoBehaviour
{
    public enum MessageType
    {
        Info,
        Alert,
	};
    public GameObject TemplateMessage;
    public float MessageSpacing = 60.0f;

    private Queue<GameObject> mActiveMessageQueue = new Queue<GameObject>();
    private int mMaxMessages = 6;
    private float mMessageDuration = 5.0f;

    public void Start()
    {
        // Tuning values override the field defaults, which are passed in as fallbacks.
        mMaxMessages = TuningVariables.Instance().GetVariableAsInt("NIM Max Lines", mMaxMessages);
        mMessageDuration = TuningVariables.Instance().GetVariableAsFloat("NIM Duration", mMessageDuration);
    }

	public void ShowMessage(string messageText, MessageType type = MessageType.Info)
    {
        // Evicts the oldest messages until there is room for one more.
        while (mActiveMessageQueue.Count >= mMaxMessages)
        {
            GameObject messageToRemove = mActiveMessageQueue.Dequeue();
            messageToRemove.SetActive(false);
            Destroy(messageToRemove);
        }

        // Queue order is oldest first. With 3 messages and spacing 60 they move to 180, 120 and
        // 60, leaving 0 free for the new one.
        int pos = mActiveMessageQueue.Count;
        foreach (GameObject message in mActiveMessageQueue)
        {
			message.transform.localPosition = new Vector3(0, pos * MessageSpacing, 0);
            pos--;
        }

        GameObject go = Instantiate(TemplateMessage) as GameObject;
        go.transform.parent = gameObject.transform;
        go.transform.localPosition = new Vector3(0, 0, 0);
        go.transform.localScale = new Vector3(1, 1, 1);

        mActiveMessageQueue.Enqueue(go);

        UiNonInteractiveMessage comp = go.GetComponent<UiNonInteractiveMessage>();
        // Alert messages are red; all others are white.
        Color messageColour = type == MessageType.Info ? Color.white : Color.red;
        comp.Initialize(messageText, messageColour, mMessageDuration, this);
    }

    public void ClearAllMessages()
    {
        foreach (GameObject message in mActiveMessageQueue)
        {
            message.gameObject.SetActive(false);
            Destroy(message.gameObject);
        }

        mActiveMessageQueue.Clear();
    }

    public void OnMessageExpired(GameObject messageGO)
    {
        // Removes the head of the queue, not necessarily messageGO; these match because every
        // message gets the same duration and so expires in creation order.
        mActiveMessageQueue.Dequeue();
        messageGO.SetActive(false);
        Destroy(messageGO);
    }
}
