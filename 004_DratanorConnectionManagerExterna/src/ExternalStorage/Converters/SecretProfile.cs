/*
 * Converts an ExternalSecret into a concrete Secret subtype. ConvertSecret renames property keys
 * through IPropertyMappingProvider, reads the Type entry to choose RDP or SSH, and hands the
 * source to the mapper for that subtype. An unknown type is recorded in WrongValues and raises
 * NotSupportedException. The static ImportProperties, used by subtype profiles, parses each
 * external value into its property or falls back to a settings value, writing messages to
 * WrongValues and DefaultValues.
 */
using System;
using System.Reflection;
using System.Text;
using AutoMapper;
using MvvmCross;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Utils;
using Dratanor.ConnectionManager.ExternalStorage.Models;

namespace Dratanor.ConnectionManager.ExternalStorage.Converters
{
	internal sealed class SecretProfile : Profile
	{
		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Style", "IDE0003:Remove instance qualification" )]
		public SecretProfile()
		{
			CreateMap<ExternalSecret, Secret>()
				.ConvertUsing( s => ConvertSecret( s ) );
		}

		private Secret ConvertSecret( ExternalSecret externalSecret )
		{
			var mapper = Mvx.IoCProvider.GetSingleton<IMapper>();
			var propertyMapping = Mvx.IoCProvider.GetSingleton<IPropertyMappingProvider>();
			// Keys without a mapping keep their name. This rename must come before the Type lookup
			// and before the subtype profile's ImportProperties, which both look up by property
			// name. Two keys mapping to one name make ToDictionary throw.
			externalSecret.PropertyValues = externalSecret.PropertyValues.ToDictionary( p => propertyMapping.GetSecretProperty( p.Key ) ?? p.Key, p => p.Value );
			// A missing or non-string Type entry becomes an empty string before conversion.
			var typeName = externalSecret.PropertyValues.TryGetValue( nameof( Secret.Type ), out var value ) ? value as string ?? string.Empty : string.Empty;
			var type = externalSecret.Type.Convert( typeName );
			switch( type )
			{
				case SecretType.Rdp:
					return mapper.Map<RdpSecret>( externalSecret );

				case SecretType.Ssh:
					return mapper.Map<SshSecret>( externalSecret );
			}

			externalSecret.WrongValues.Add( string.Format( SecretsResources.Unknow_secret_type, typeName ) );
			throw new NotSupportedException();
		}

		public static void ImportProperties( ExternalSecret externalSecret, object secret, object settings, PropertyInfo[] properties, string[] displayNames, bool[] hasDefaults )
		{
			var values = externalSecret.PropertyValues;

			for( int i = 0; i < properties.Length; i++ )
			{
				var property = properties[ i ];

				// A value is used only if it is a non-empty string or an int. An int is turned
				// into its decimal text, so a Port of 3389 becomes "3389" and is parsed like text
				// input. Null, empty strings and other types fall through to the default branch.
				if( values.TryGetValue( property.Name, out var value ) && ( ( ( value as string )?.Length > 0 ) || ( value is int && ( value = ( ( int ) value ).ToString() ) != null ) ) )
				{
					var stringValue = ( string ) value;

					// On a failed conversion the property keeps its current value and the display
					// name and raw text are recorded.
					if( stringValue.Convert( property.PropertyType, false, out value ) )
						property.SetValue( secret, value );
					else
						externalSecret.WrongValues.Add( string.Format( SecretsResources.Unknow_value_of_property_for_secret, displayNames[ i ], stringValue ) );
				}
				else if( hasDefaults[ i ] )
				{
					// The same PropertyInfo is read from settings. Bool and AudioResources values
					// use one message format, and every other value uses the format without
					// spaces.
					property.SetValue( secret, value = property.GetValue( settings ) );
					externalSecret.DefaultValues.Add( string.Format( value is bool || value is AudioResources ? SecretsResources.Default_value_of_property_for_secret : SecretsResources.Default_value_without_spaces_of_property_for_secret, displayNames[ i ], value.Description() ) );
				}
			}
		}
	}
}
