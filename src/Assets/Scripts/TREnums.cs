// Kinds and steps the game's pages, menus and saves name.

public enum TRPageType
{
    TrainPage,
    StationPage,
    MapPage
}

public enum TRDlgEffect
{
    None,
    Confetti,
    Breakdown,
    Splinters,
    MakeItRain
}

// saved as its int value
public enum TRJobType
{
    /// <summary>
    /// Reordering or inserting members changes which type a saved job loads as.
    /// </summary>
    Standard,
    Crate,
    SpecialCrate,
    VIP
}

public enum TRCraftMode
{
    NewEngine,
    NewFuel
}

public enum TRYardType
{
    none,
    engine,
    fuel
}

/// <summary>
/// Every member needs a text in TRTips._text, or ShowTip throws KeyNotFoundException.
/// </summary>
public enum TRTip
{
    Bank,
    Events,
    Repairing,
    Shop,
    TrackLayout,
    JobValues,
    StationYard
}

/// <summary>
/// The order must match TRAchievementsList._about, which is indexed by the int value. The names are
/// shown split at capitals and are reported to Google Play through ToString.
/// </summary>
public enum TRAchievementType
{
    OperationEurope, MonopolyEurope,
    OperationAfrica, MonopolyAfrica,
    OperationNorthAmerica, MonopolyNorthAmerica,
    OperationAsia, MonopolyAsia,
    OperationSouthAmerica, MonopolySouthAmerica,
    OperationOceania, MonopolyOceania,
    StartingEvent, CurrentEvent, MainEvent,
    FullyLicensed,
    SteamerSet, ExpressSet, StandardSet, ZephyrSet, FreighterSet,
    TinyTycoon, TrainEmpire, SteelTitan, IronFleet
}

// Step0 is "no step"
public enum TRTutorialStep
{
    /// <summary>
    /// Step0 comes first, so it is also the default value of an unset TRTutorialStep.
    /// </summary>
    Step0, Step1, Step2, Step3, Step4, Step5, Step6, Step7, Step8, Step9, Step10,
    Step11, Step12, Step13, Step14, Step15, Step16, Step17, Step18, Step19, Step20,
    Step21, Step22, Step23, Step24, Step25, Step26, Step27, Step28, Step29, Step30,
    Step31, Step32, Step33, Step34, Step35, Step36, Step37, Step38, Step39, Step40,
    Step41, Step42
}
