/*
 * Holds a reference to the game group it is created for, passed in through its constructor.
 */
using UnityEngine;
using JCsLogging.Logging;

public class CollisionManager {
    private static readonly JCsLogger log = new JCsLogger(typeof(CollisionManager));

    public GameGroupData gameGroup;
    
    public CollisionManager(GameGroupData gameGroup) {
        this.gameGroup = gameGroup;
    }

}
