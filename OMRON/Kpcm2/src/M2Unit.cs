/*
 * Holds a SettingM2 configuration, created in the constructor and replaceable through the Setting
 * property, and leaves all disposal to DataUnit.
 */
using System.Windows.Forms;
using System.Data.Common;
using System.Management;
using System.Data.SqlClient;


namespace OMRON
{
	public class M2Unit : DataUnit
	{
		// Cau hinh	
		public SettingM2 m_SettingM2; 

		public M2Unit()
		{
			m_SettingM2 = new SettingM2();
		}
		
		
		public SettingM2 Setting
		{
			get
			{
				return m_SettingM2;
			}
			set
			{
				m_SettingM2 = value;
			}
		}
		
		protected override void Dispose(bool disposing)
		{
			if( disposing ) 
			{
				try
				{
				}
				finally
				{
					// The finally block still runs base disposal if anything in the try block
					// throws.
					base.Dispose( disposing );
				}
			}
			else
			{
				base.Dispose( disposing );
			}
		}

	}
}
