/*
 * Holds one cycle turn: its sequence number, start and turn positions, start and end times, turn
 * delay, direction, an active flag, and the model rotations before and after the turn. Everything
 * except the flag and the rotations is fixed at construction.
 */
using UnityEngine;

public class TracerTurnCommand
{
    /// <summary>
    /// Shared across all instances. Each command built without an explicit number takes the current
    /// value and increments it, so numbers rise in creation order.
    /// </summary>
    private static int currentSequenceNumber;
    private int sequenceNumber;
    private Vector3 startPosition;
    private Vector3 turnPosition;
    private float startTime;
    private float endTime;
    private float turnDelaySeconds;
    private MoveCycleDigitally.Direction direction;
    private bool isActive;

    public TracerTurnCommand(Vector3 startPosition, Vector3 turnPosition, float startTime, float endTime, float turnDelaySeconds, MoveCycleDigitally.Direction direction)
        : this(currentSequenceNumber++, startPosition, turnPosition, startTime, endTime, turnDelaySeconds, direction)
    {
    }

    /// <summary>
    /// Both rotations stay identity until a caller sets them.
    /// </summary>
    private Quaternion modelRotationBeforeTurn = Quaternion.identity;
    private Quaternion modelRotationAfterTurn = Quaternion.identity;

    /// <summary>
    /// Takes the sequence number as given and leaves the shared counter unchanged.
    /// </summary>
    public TracerTurnCommand(int sequenceNumber, Vector3 startPosition, Vector3 turnPosition, float startTime, float endTime, float turnDelaySeconds, MoveCycleDigitally.Direction direction)
    {
        this.sequenceNumber = sequenceNumber;
        this.startPosition = startPosition;
        this.turnPosition = turnPosition;
        this.startTime = startTime;
        this.endTime = endTime;
        this.turnDelaySeconds = turnDelaySeconds;
        this.direction = direction;
    }

    public int SequenceNumber { get { return sequenceNumber; } }
    public Vector3 StartPosition { get { return startPosition; } }
    public Vector3 TurnPosition { get { return turnPosition; } }
    public float StartTime { get { return startTime; } }
    public float EndTime { get { return endTime; } }
    public float TurnDelaySeconds { get { return turnDelaySeconds; } }
    public MoveCycleDigitally.Direction Direction { get { return direction; } }
    public bool IsActive
    {
        get { return isActive; }
        set { isActive = value; }
    }

    public Quaternion ModelRotationBeforeTurn
    {
        get { return modelRotationBeforeTurn; }
        set { modelRotationBeforeTurn = value; }
    }

    public Quaternion ModelRotationAfterTurn
    {
        get { return modelRotationAfterTurn; }
        set { modelRotationAfterTurn = value; }
    }
}
