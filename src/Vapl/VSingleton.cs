/*
 * Makes one instance of T on the first Singleton call and returns that same instance afterwards.
 */
namespace Vapl {
	// ただのクラスのシングルトン
	public class VSingleton<T> where T : class, new() {
		private static T _Instance;
		public static T Singleton() {
			if (_Instance==null) _Instance = new T();
			return _Instance;
		}
	}

	// ジェスチャ
	public class VGesture : VSingleton<VGesture> {
	}
}
