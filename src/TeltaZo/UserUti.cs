using System;

namespace TeltaZo
{
	/// <summary>
	/// [Nov2024] Serve per dare informazioni sull'utente che sta usando la web app non specificata
	/// </summary>
	public static class UserUti
	{
		internal static Func<User> User_fn;

		public static void SetUser(Func<User> User)
		{
			User_fn = User;
		}

		public static int idUser { get { try { return user?.id ?? (int)Defs.Null; } catch (Exception e) { return (int)Defs.Null; } } }
		public static String userName { get { return user?.name; } }
		public static User user { get { return User_fn?.Invoke(); } }

		public class User
		{
			public int id;
			public String name;
		}
	}
}
