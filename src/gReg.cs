/// <summary>
/// True only for CarName.Moto; false for Car and any other value.
/// </summary>
public static class gReg
{
	public static bool IsMoto(CarName car)
	{
		return car == CarName.Moto;
	}
}
