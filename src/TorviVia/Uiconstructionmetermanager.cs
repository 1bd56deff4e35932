/*
 * Keeps one construction meter object per building ID under this GameObject. It subscribes each
 * meter to its building's ConstructionMeterUpdated and BuildingMoved events, so the meter
 * refreshes and follows the building. Unregistering removes those subscriptions and destroys the
 * meter.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TorviVia
{
    public class UiConstructionMeterManager : MonoBehaviour
    {
        public GameObject ConstructionMeterPrefab;

        private Dictionary<long, GameObject> mMeterMap = new Dictionary<long, GameObject>();

        public void RegisterForConstructionMeter(BuildingBase building, float positionX, float positionY)
        {            
            GameObject meterObject;
            // Registering a building that already has a meter reuses that object and only
            // reactivates and repositions it.
            if (mMeterMap.ContainsKey(building.ID))
            {
                meterObject = mMeterMap[building.ID];
            }
            else
            {
                meterObject = (GameObject)Instantiate(ConstructionMeterPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
            }

            meterObject.SetActive(true);
            meterObject.transform.parent = gameObject.transform;
            meterObject.transform.position = new Vector3(positionX, positionY, 0f);

            UiConstructionMeter meter = meterObject.GetComponent<UiConstructionMeter>();
           
            //Subscribe
            building.ConstructionMeterUpdated += meter.OnDisplayUpdate;
            building.BuildingMoved += meter.OnPositionUpdate;

            meter.SetHeightOffset(building.EntityDefinition.FloatTextHeight);

            mMeterMap[building.ID] = meterObject;
        }

        public void UnregisterForConstructionMeter(BuildingBase building)
        {
            if (mMeterMap.ContainsKey(building.ID))
            {
                UiConstructionMeter meter = mMeterMap[building.ID].GetComponent<UiConstructionMeter>();

                // Handlers are removed before Destroy, so the building holds no delegates to the
                // destroyed meter.
                building.ConstructionMeterUpdated -= meter.OnDisplayUpdate;
                building.BuildingMoved -= meter.OnPositionUpdate;

                Destroy(mMeterMap[building.ID]);
                mMeterMap.Remove(building.ID);
            }
        }
    }
}
