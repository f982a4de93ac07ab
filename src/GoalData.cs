/*
 * Links to the next goal and the AutoVehicle.aiType this node is for.
 */
using UnityEngine;

public class GoalData : MonoBehaviour {

    public GameObject nextGoal;
    public AutoVehicle.aiType nodeUser;

}
