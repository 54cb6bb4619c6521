/*
 * Enumerations for the weigh-and-pack layer: how a product is sold and priced, its date mark,
 * how a pack passed its fill check, price reductions, scale makes and protocols, and trace sites.
 */
namespace SelnoVex.Core.Weighing;

public enum SaleType { Weighed = 0, FixedWeight = 1, Count = 2, Each = 3 }

public enum PriceSetting { Station = 0, Always = 1, Never = 2 }

public enum PriceSource { None = 0, Computer = 1, Scale = 2 }

public enum CheckResult { Ok = 0, Under = 1, Over = 2, NonStandard = 3, Inadequate = 4 }

public enum DateKind { UseBy = 0, BestBefore = 1, None = 2 }

public enum ReductionKind { PercentOff = 0, AmountOffPerKg = 1, NewPricePerKg = 2, AmountOff = 3, NewPrice = 4 }

public enum ScaleBrand { Simulator = 0, CasPdn = 1, AveryBerkel = 2, Dibal = 3, Longfly = 4, Other = 5 }

public enum ScaleProtocol
{
    Simulator = 0,
    LongflyDll = 1,
    LongflySerial = 2,
    EcrWeightRequest = 3,
    ContinuousText = 4,
    Dialog06 = 5,
    Custom = 6,
}

public enum TraceSiteKind { Establishment = 0, Slaughterhouse = 1, CuttingPlant = 2 }

/// <summary>A COM port's parity, as the settings store it; the values match the serial port's own.</summary>
public enum SerialParity { None = 0, Odd = 1, Even = 2, Mark = 3, Space = 4 }
