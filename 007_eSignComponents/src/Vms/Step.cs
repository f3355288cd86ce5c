using System;

namespace eSign.Components.Vms
{
	/// <summary>
	/// Bước tin hành công việc
	/// 
	/// </summary>
	public class Step
	{
		/// <summary>
		/// Key xác định bước, dùng để tham chiếu
		/// </summary>
		public string Type { get; set; }
		/// <summary>
		/// Tên hiển thị của bước
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Bước này có thể thêm/xóa được hay không
		/// </summary>
		public bool IsRemovable { get; set; }

		/// <summary>
		/// Free slot for data attached to the step by its user.
		/// </summary>
		public object Tag { get; set; }
	}
}
