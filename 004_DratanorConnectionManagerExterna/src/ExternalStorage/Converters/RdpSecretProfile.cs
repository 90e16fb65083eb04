/*
 * Maps an ExternalSecret onto an RdpSecret with AutoMapper. Credentials are mapped from the whole
 * source and every other member is ignored, so the RDP settings are filled by an after-map step.
 * That step passes three index-aligned tables (property, display text, whether a user default
 * applies) to SecretProfile.ImportProperties, with the user's RDP settings from the IoC container
 * as defaults. It then reconciles DesktopSize with the custom width and height and resets UserName
 * and Password on the result.
 */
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

		/// <summary>
		/// Index i here, in displayNames and in hasDefaults describes one property, so all three
		/// must keep the same length and order. The shared loop runs to properties.Length and
		/// indexes the other two arrays with the same i.
		/// </summary>
		private static readonly string[] propertyNames =
		{
			/*0*/ nameof(Secret.Name),
			/*1*/ nameof(Secret.ComputerName),
			/*2*/ nameof(RdpSecret.Port),
			/*3*/ nameof(RdpSecret.UserName),
			/*4*/ nameof(RdpSecret.Password),
			/*5*/ nameof(RdpSecret.DesktopSize),
			/*6*/ nameof(RdpSecret.CustomWidth),
			/*7*/ nameof(RdpSecret.CustomHeight),
			/*8*/ nameof(RdpSecret.AutoExpand),
			/*9*/ nameof(RdpSecret.ColorDepth),
			/*10*/ nameof(RdpSecret.RunAsAdmin),
			/*11*/ nameof(RdpSecret.IsLocalClipboardEnabled),
			/*12*/ nameof(RdpSecret.IsLocalDrivesEnabled),
			/*13*/ nameof(RdpSecret.IsLocalPrinterEnabled),
			/*14*/ nameof(RdpSecret.IsLocalSmartCardsEnabled),
			/*15*/ nameof(RdpSecret.Audio),
			/*16*/ nameof(RdpSecret.IsRecordAudio),
		};

		/// <summary>
		/// Text placed into WrongValues and DefaultValues messages. Entry 5 is also the prefix that
		/// ImportProperties below searches DefaultValues for, so it must stay the desktop-size
		/// resource.
		/// </summary>
		private static readonly string[] displayNames =
		{
			/*0*/ nameof(Secret.Name),
			/*1*/ nameof(Secret.ComputerName),
			/*2*/ nameof(RdpSecret.Port),
			/*3*/ nameof(RdpSecret.UserName),
			/*4*/ nameof(RdpSecret.Password),
			/*5*/ CommonResources.RdpSecret_Desktop_size,
			/*6*/ nameof(RdpSecret.CustomWidth),
			/*7*/ nameof(RdpSecret.CustomHeight),
			/*8*/ nameof(RdpSecret.AutoExpand),
			/*9*/ nameof(RdpSecret.ColorDepth),
			/*10*/ CommonResources.RdpSecret_Admin_mode,
			/*11*/ CommonResources.RdpSecret_Redirect_clipboard,
			/*12*/ CommonResources.RdpSecret_Redirect_drives,
			/*13*/ CommonResources.RdpSecret_Redirect_printers,
			/*14*/ CommonResources.RdpSecret_Redirect_smart_cards,
			/*15*/ nameof(RdpSecret.Audio),
			/*16*/ nameof(RdpSecret.IsRecordAudio),
		};

		/// <summary>
		/// When true and the external value is missing or empty, the same-named user RDP setting is
		/// copied in and a note is added to DefaultValues.
		/// </summary>
		private static readonly bool[] hasDefaults =
		{
			/*0*/ false,
			/*1*/ false,
			/*2*/ false,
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
		};

		/// <summary>
		/// Filled once by the static constructor, in the order of propertyNames. GetProperty yields
		/// null for a name not found on RdpSecret.
		/// </summary>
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
			// Because all other members are ignored, every RDP setting on the result comes from
			// ImportProperties in AfterMap.
			CreateMap<ExternalSecret, RdpSecret>()
				.ForMember( d => d.Credentials, c => c.MapFrom( s => s ) )
				.AfterMap( ( s, d ) => ImportProperties( s, d ) )
				.ForAllOtherMembers( d => d.Ignore() );
		}

		#endregion Constructors

		#region Methods

		private void ImportProperties( ExternalSecret externalSecret, RdpSecret rdpSecret )
		{
			// The defaults are read again on each mapping.
			var settingsProvider = Mvx.IoCProvider.GetSingleton<IUserSettingsProvider>();
			var defaults = settingsProvider.UserSettings.RdpSettings;

			SecretProfile.ImportProperties( externalSecret, rdpSecret, defaults, properties, displayNames, hasDefaults );

			DesktopSize desktopSize = default;

			// Example: CustomWidth 1920 and CustomHeight 1080 are both positive; if
			// TryParseDesktopWidth accepts them, DesktopSize takes the parsed size and any
			// desktop-size default note is dropped, since the size came from the import.
			if( rdpSecret.CustomHeight > 0 && rdpSecret.CustomWidth > 0 && DesktopSizeExtensions.TryParseDesktopWidth( rdpSecret.CustomWidth, rdpSecret.CustomHeight, out desktopSize ) )
			{
				rdpSecret.DesktopSize = desktopSize;
				externalSecret.DefaultValues.RemoveAll( s => s.StartsWith( CommonResources.RdpSecret_Desktop_size ) );
			}
			else
			{
				// Otherwise the custom sizes are zeroed, and when a desktop-size default note
				// exists, DesktopSize is set to the user default again.
				rdpSecret.CustomHeight = 0;
				rdpSecret.CustomWidth = 0;
				if( externalSecret.DefaultValues.Exists( s => s.StartsWith( CommonResources.RdpSecret_Desktop_size ) ) )
					rdpSecret.DesktopSize = defaults.DesktopSize;
			}

			// UserName and Password are reset here after ImportProperties has read them; login
			// data on the result comes only from the Credentials mapping.
			rdpSecret.UserName = default;
			rdpSecret.Password = default;
		}

		#endregion Methods
	}
}
