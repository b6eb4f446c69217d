using System.Threading.Tasks;

namespace DalmeLio.Services.Licensing;

public sealed partial class LicensingService
{
	/// <summary>
	/// True while a licence or trial with a valid signature is stored and has not expired.
	/// </summary>
	public async Task<bool> IsActive()
	{
		var info = await GetInfo();
		return info != null && !info.IsExpired;
	}
}
