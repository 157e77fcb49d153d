/// <summary>
/// Vehicle kinds with fixed values 0 and 1; gReg.IsMoto tests for Moto.
/// </summary>
public enum CarName
{
	Car = 0,
	Moto = 1
}
