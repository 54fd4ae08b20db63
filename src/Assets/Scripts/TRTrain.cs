/*
 * The constructor builds the engine first, then each job's cars in job order, then lays them out.
 * addCarInfo and remCarInfo change trainInfo.jobs and the cars list together and then call
 * realignCars, so positions and trainLength follow every change.
 */
using System.Collections.Generic;

// The side view of a railroad: its engine and, behind it, one car for each car of its jobs.
public class TRTrain : FContainer
{
    public TRTrainInfo trainInfo;
    public TREngine engine;
    public List<TRCar> cars = new List<TRCar>();
    public float trainLength;

    public TRTrain(TRTrainInfo ti)
    {
        trainInfo = ti;
        engine = new TREngine(ti.engineInfo, true, ti.trainID);
        engine.addImg();
        AddChild(engine);
        foreach (TRJobInfo job in ti.jobs)
        {
            addCars(job);
        }
        realignCars();
    }

    void addCars(TRJobInfo job)
    {
        for (int i = 0; i < job.numCars; i++)
        {
            TRCar car = new TRCar(job, i);
            car.addImg();
            car.addPassengers();
            cars.Add(car);
            AddChild(car);
        }
    }

    public void addCarInfo(TRJobInfo job)
    {
        // A job is listed only once, but addCars runs even when it was already listed.
        if (!trainInfo.jobs.Contains(job)) trainInfo.jobs.Add(job);
        addCars(job);
        realignCars();
    }

    public void remCarInfo(TRJobInfo job)
    {
        trainInfo.jobs.Remove(job);
        // The loop runs over a copy because matching cars are removed from the list inside it.
        foreach (TRCar car in cars.ToArray())
        {
            if (car.carInfo == job)
            {
                cars.Remove(car);
                RemoveChild(car);
            }
        }
        realignCars();
    }

    // cars one after another behind the engine
    public void realignCars()
    {
        // Worked example: with engineLength 100 and two cars 40 wide, the cars go to x -100 and
        // -140, and trainLength ends as 180.
        float x = -engine.engineLength;
        foreach (TRCar car in cars)
        {
            car.SetPosition(x, 0);
            x -= car.wheels.width;
        }
        trainLength = -x;
    }
}
