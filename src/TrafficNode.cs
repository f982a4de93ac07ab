using UnityEngine;

public class TrafficNode : MonoBehaviour {

	public GameObject playerSpawnPoint;

	// where am I in the tile matrix
	public Vector2 myCellIndex;
	public int myTileType;

	public GameObject[] vehicleSpawns;
	public GameObject[] humanSpawns;
    public GameObject[] bicycleSpawns;

    [Space]
    public GameObject parkingGroup;
	public GameObject[] parkingVehicles;
    public bool isTransition;

    public GameObject streetLights;
    public TimeOfDay _tod;

    public ObjectPool myPool;
    public bool isOuterCell;
    // interval to check if street lights should be switched on at dusk
    public int checkLightInterval = 1;

	/// <summary>
	/// Starting at -99 makes the first check run on the first physics step.
	/// </summary>
	float lastCheckLights = -99;

    private void FixedUpdate() {
        // Street lights copy TimeOfDay.lightState at most once per checkLightInterval seconds.
        // Outer cells and nodes without lights skip this.
        if (streetLights != null && !isOuterCell) {
            if (Time.time - lastCheckLights > checkLightInterval) {
                lastCheckLights = Time.time;
                streetLights.SetActive(_tod.lightState);
            }
        }
    }
}
