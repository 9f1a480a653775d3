using Newtonsoft.Json;
// ReSharper disable once CheckNamespace
namespace Bribevan {
	/// <summary>
	/// 占位类
	/// </summary>
	public class EmptyClass {

	}

}
