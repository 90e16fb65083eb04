using System;
using System.Reflection;
using AutoMapper;
using MvvmCross;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Utils;
using Dratanor.ConnectionManager.ExternalStorage.Models;

namespace Dratanor.ConnectionManager.ExternalStorage.Converters
{
	internal sealed class RdpSecretProfile : Profile
	{
		#region Fields

		private static readonly string[] propertyNames =
		{
			/*0*/ nameof(Secret.Name),
			/*1*/ nameof(RdpSecret.Host),
			/*2*/ nameof(RdpSecret.Port),
			/*3*/ nameof(RdpSecret.UserName),
			/*4*/ nameof(RdpSecret.Password),
			/*5*/ nameof(RdpSecret.DesktopSize),
			/*6*/ nameof(RdpSecret.Admin_mode),
			/*7*/ nameof(RdpSecret.Password_hash),
			/*8*/ nameof(RdpSecret.Use_temp_certificate),
			/*9*/ nameof(RdpSecret.Client_display),
			/*10*/ nameof(RdpSecret.Connect_console),
			/*11*/ nameof(RdpSecret.Persistent_bitmap_caching),
			/*12*/ nameof(RdpSecret.Allow_desktop_composition),
			/*13*/ nameof(RdpSecret.Enable_fonts_smoothing),
			/*14*/ nameof(RdpSecret.Display_connection_bar),
			/*15*/ nameof(RdpSecret.Desktop_background),
			/*16*/ nameof(RdpSecret.Cursor_shadow),
			/*17*/ nameof(RdpSecret.Redirect_drives),
			/*18*/ nameof(RdpSecret.Redirect_audio),
			/*19*/ nameof(RdpSecret.Redirect_printers),
			/*20*/ nameof(RdpSecret.Redirect_clipboard),
			/*21*/ nameof(RdpSecret.Redirect_smart_cards),
			/*22*/ nameof(RdpSecret.Redirect_ports),
			/*23*/ nameof(RdpSecret.Gateway_Enabled),
			/*24*/ nameof(RdpSecret.Gateway_host),
		};

		private static readonly string[] displayNames =
		{
			/*0*/ nameof(Secret.Name),
			/*1*/ nameof(RdpSecret.Host),
			/*2*/ nameof(RdpSecret.Port),
			/*3*/ nameof(RdpSecret.UserName),
			/*4*/ nameof(RdpSecret.Password),
			/*5*/ CommonResources.RdpSecret_Desktop_size,
			/*6*/ CommonResources.RdpSecret_Admin_mode,
			/*7*/ CommonResources.RdpSecret_Password_hash,
			/*8*/ CommonResources.RdpSecret_Use_temp_certificate,
			/*9*/ CommonResources.RdpSecret_Client_display,
			/*10*/ CommonResources.RdpSecret_Connect_console,
			/*11*/ CommonResources.RdpSecret_Persistent_bitmap_caching,
			/*12*/ CommonResources.RdpSecret_Allow_desktop_composition,
			/*13*/ CommonResources.RdpSecret_Enable_fonts_smoothing,
			/*14*/ CommonResources.RdpSecret_Display_connection_bar,
			/*15*/ nameof(RdpSecret.Desktop_background),
			/*16*/ CommonResources.RdpSecret_Cursor_shadow,
			/*17*/ CommonResources.RdpSecret_Redirect_drives,
			/*18*/ CommonResources.RdpSecret_Redirect_clipboard_desc,
			/*19*/ CommonResources.RdpSecret_Redirect_printers,
			/*20*/ CommonResources.RdpSecret_Redirect_clipboard,
			/*21*/ CommonResources.RdpSecret_Redirect_smart_cards,
			/*22*/ CommonResources.RdpSecret_Redirect_ports,
			/*23*/ CommonResources.Gateway_Connect_Through_Gateway,
			/*24*/ CommonResources.Gateway_Server_Name,
		};

		private static readonly bool[] hasDefaults =
		{
			/*0*/ false,
			/*1*/ false,
			/*2*/ true,
			/*3*/ false,
			/*4*/ false,
			/*5*/ true,
			/*6*/ false,
			/*7*/ false,
			/*8*/ true,
			/*9*/ true,
			/*10*/ true,
			/*11*/ true,
			/*12*/ true,
			/*13*/ true,
			/*14*/ true,
			/*15*/ true,
			/*16*/ true,
			/*17*/ false,
			/*18*/ false,
			/*19*/ false,
			/*20*/ false,
			/*21*/ false,
			/*22*/ false,
			/*23*/ false,
			/*24*/ false,
		};

		private static readonly PropertyInfo[] properties;

		#endregion Fields

		#region Constructors

		static RdpSecretProfile()
		{
			var secretType = typeof( RdpSecret );
			properties = new PropertyInfo[ propertyNames.Length ];

			for( int i = 0; i < propertyNames.Length; i++ )
				properties[ i ] = secretType.GetProperty( propertyNames[ i ] );
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Style", "IDE0003:Remove instance qualification" )]
		public RdpSecretProfile()
		{
			CreateMap<ExternalSecret, RdpSecret>()
				.ForMember( d => d.Credentials, c => c.MapFrom( s => s ) )
				.AfterMap( ( s, d ) => ImportProperties( s, d ) )
				.ForAllOtherMembers( d => d.Ignore() );
		}

		#endregion Constructors

		#region Methods

		private void ImportProperties( ExternalSecret externalSecret, RdpSecret rdpSecret )
		{
			var settingsProvider = Mvx.IoCProvider.GetSingleton<IUserSettingsProvider>();
			var defaults = settingsProvider.UserSettings.RdpSettings;

			SecretProfile.ImportProperties( externalSecret, rdpSecret, defaults, properties, displayNames, hasDefaults );

			DesktopSize desktopSize = default;

			if( rdpSecret.CustomHeight > 0 && rdpSecret.CustomWidth > 0 && rdpSecret.CustomWidth.TryParseDesktopWidth( rdpSecret.CustomHeight, out desktopSize ) )
			{
				rdpSecret.DesktopSize = desktopSize;
				externalSecret.DefaultValues.RemoveAll( s => s.StartsWith( CommonResources.RdpSecret_Desktop_size ) );
			}
			else
			{
				rdpSecret.CustomHeight = 0;
				rdpSecret.CustomWidth = 0;
				rdpSecret.DesktopSize = defaults.DesktopSize;
			}

			rdpSecret.UserName = default;
			rdpSecret.Password = default;
		}

		#endregion Methods
	}
}
