using UnityEngine;
using VeldaVio.DynamixelForUnity.x64;
using Xunit;

public class LicenceTests
{
    [Fact]
    public void UnknownSerialIsRefusedAndRunsInEvaluationMode()
    {
        var dxl = new GameObject().AddComponent<DynamixelForUnity>();
        var verif = new PelvatroVerif("someone@example.com", "UNKNOWN-SERIAL");

        Assert.False(dxl.Verificate(verif));
        Assert.False(dxl.Verification);
        Assert.False(verif.Valid);
        Assert.Equal("invalid_serial_code", verif.Message);
    }
}
