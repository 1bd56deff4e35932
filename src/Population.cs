/*
 * Keeps the settlement's population count and raises PopulationChanged whenever the
 * TotalPopulation setter changes it, except while the world is deserializing. AddPopulation,
 * SetPopulation and RemovePopulation all go through that setter. The debug menu entries registered
 * in Start change the count by 5 and also queue a matching server transaction.
 */
using UnityEngine;

public class Population : MonoBehaviour {

	public World World;

    private int mTotalPopulation;    
    public event PopulationChangedEventHandler PopulationChanged;
    public delegate void PopulationChangedEventHandler(Population sender, int oldValue, int newValue);

    public event PopulationAttritionEventHandler PopulationAttrition;
    public delegate void PopulationAttritionEventHandler(Population sender, int amount);
	
    protected virtual void OnPopulationChanged(int oldValue, int newValue) {

        if(PopulationChanged != null) {
            PopulationChanged(this, oldValue, newValue);
        }
    }

    public virtual void OnPopulationAttrition(int amount) {

        if(PopulationAttrition != null) {
            PopulationAttrition(this, amount);
        }

    }


	// Use this for initialization
	void Start () {

        // Setting the field directly skips the setter, so no PopulationChanged event fires at
        // startup.
        mTotalPopulation = 0;

		if(World.DebugMenu != null)
		{
			//add debug gui functions
			World.DebugMenu.RegisterDebugMenuItem("Population", "Add Population", DebugAddPopulation);
			World.DebugMenu.RegisterDebugMenuItem("Population", "Remove Population", DebugRemovePopulation);
		}
	}
	
	// Update is called once per frame
	void Update () 
    {
	}
    public void AddPopulation(int population) 
    {
        TotalPopulation += population;
    }

    public void SetPopulation(int population)
    {
        TotalPopulation = population;
    }

    /// <summary>
    /// Never lets the total drop below 1 and returns how much was actually removed. For example,
    /// with a total of 3, removing 5 leaves 1 and returns 2.
    /// </summary>
    public int RemovePopulation(int population) 
    {
        int oldPopulation = TotalPopulation;
        TotalPopulation = Mathf.Max(1, TotalPopulation - population);
        int actualRemoved = oldPopulation - TotalPopulation;
        
        return actualRemoved;
    }

    
    //--- Debug / Cheat functions ---

    //add population button
    public void DebugAddPopulation(DebugMenuButtonInfo buttonInfo)
    {
        DebugAddPopulation(5);
    }

	public void DebugAddPopulation(int population)
	{
		AddPopulation(population);
		
		Transaction transaction = TransactionFactory.DBG_CreateAddPopulationTransaction(population);
        World.ServerSync.EnqueueTransaction(transaction);

	}    
	
	//remove population button
	public void DebugRemovePopulation(DebugMenuButtonInfo buttonInfo)
	{
		DebugRemovePopulation(5);
	}
	
	public void DebugRemovePopulation(int population)
	{
		RemovePopulation(population);

		Transaction transaction = TransactionFactory.CreatePopulationKilledTransaction(population);
        World.ServerSync.EnqueueTransaction(transaction);
	}
	
	
	/// <summary>
	/// The setter ignores assignments that leave the value unchanged, so PopulationChanged only
	/// reports real changes, with the old and new values.
	/// </summary>
	public int TotalPopulation {

        get { return mTotalPopulation; }
        set
        {
            if(value != mTotalPopulation) {

                //cache old value
                int oldValue = mTotalPopulation;

                //store new value
                mTotalPopulation = value;

                // While the world is deserializing, the value is still stored but no listener is
                // told about it.
                if(!(World.Instance.IsDeserializing)) {
                    OnPopulationChanged(oldValue, mTotalPopulation);
                }
            }
        }
    }

}
