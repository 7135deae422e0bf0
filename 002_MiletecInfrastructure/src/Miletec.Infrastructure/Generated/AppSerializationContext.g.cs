#nullable enable
#pragma warning disable CS0162 // Unreachable code
#pragma warning disable CS0219 // Variable assigned but never used
#pragma warning disable CS8601 // Possible null reference assignment

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Miletec.Infrastructure
{
    [System.Text.Json.Serialization.JsonSourceGenerationOptions(PropertyNamingPolicy = System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase, AllowTrailingCommas = false, ReadCommentHandling = System.Text.Json.JsonCommentHandling.Disallow, UnmappedMemberHandling = System.Text.Json.Serialization.JsonUnmappedMemberHandling.Disallow, DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.Never)]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::PartialVerseQuery))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::BookContent))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::SongGroup))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::PlaylistCollection))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::SerializedModelTwo))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::BookListing))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ChapterMessage))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::BookSummary))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ChapterContent))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::BookReference))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::KeyRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ReadingStatus))]
    [global::System.CodeDom.Compiler.GeneratedCode("System.Text.Json.SourceGeneration", "10.0.14.42308")]
    internal sealed partial class RemoteJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Miletec.Core.Remote.RemoteVerse>? remoteVerseTypeInfo;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::BookListing>? booksMessageTypeInfo;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ChapterMessage>? chapterMessageTypeInfo;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::BookSummary>? verseQueryTypeInfoCache;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::BookReference>? noticeTypeInfoCache;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::KeyRequest>? pairRequestInfo;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ReadingStatus>? pairResponseInfo;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SerializedModelTwo>? playlistMessageInfo;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::PlaylistCollection>? playlistsMessageInfo;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::PartialVerseQuery>? remoteRequestInfo;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::SongGroup>? songsMessageInfo;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::BookContent>? stateMessageInfo;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ChapterContent>? verseResultInfo;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemoteBook>>? bookListInfo;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemotePlaylist>>? playlistListInfo;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemoteSlide>>? slideListInfo;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemoteSong>>? cachedSongListInfo;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemoteVerse>>? cachedVerseListInfo;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Int32>? cachedIntInfo;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Int32?>? cachedNullableIntInfo;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Int64>? cachedLongInfo;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Int64?>? cachedNullableLongInfo;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.String>? cachedStringInfo;

        private const global::System.Reflection.BindingFlags bindingFlags = global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic;

        // Each public property memoizes the type info resolved from the options;
        // the Create* factories build it once per options instance.
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Boolean> booleanTypeInfo;
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Boolean> Boolean
        {
            get => booleanTypeInfo ?? (booleanTypeInfo = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Boolean>)Options.GetTypeInfo(typeof(global::System.Boolean)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Boolean> CreateBooleanTypeInfo(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryCreateValueInfo(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Boolean>? jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.Boolean>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.BooleanConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Miletec.Core.Remote.RemoteBook>? remoteBookTypeInfo;
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Miletec.Core.Remote.RemoteBook> RemoteBook
        {
            get => remoteBookTypeInfo ?? (remoteBookTypeInfo = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Miletec.Core.Remote.RemoteBook>)Options.GetTypeInfo(typeof(global::Miletec.Core.Remote.RemoteBook)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Miletec.Core.Remote.RemoteBook> CreateRemoteBookTypeInfo(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryCreateValueInfo(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Miletec.Core.Remote.RemoteBook>? jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Miletec.Core.Remote.RemoteBook>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Miletec.Core.Remote.RemoteBook((global::System.Int32)args[0], (global::System.String)args[1], (global::System.Int32)args[2]),
                    PropertyMetadataInitializer = _ => CreateRemoteBookPropertyInfos(options),
                    ConstructorParameterMetadataInitializer = GetRemoteBookParameterInfos,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Miletec.Core.Remote.RemoteBook).GetConstructor(
                        bindingFlags,
                        null,
                        new[] {
                            typeof(global::System.Int32),
                            typeof(global::System.String),
                            typeof(global::System.Int32)},
                        null)!,
                    SerializeHandler = this.WriteRemoteBook,
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Miletec.Core.Remote.RemoteBook>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CreateRemoteBookPropertyInfos(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];

            {
                var info = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Int32>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::Miletec.Core.Remote.RemoteBook),
                    Converter = null,
                    Getter = static obj => ((global::Miletec.Core.Remote.RemoteBook)obj).Number,
                    Setter = static (obj, value) => ((global::Miletec.Core.Remote.RemoteBook)obj).Number = value!,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = global::Localization.StringTable.GetString323(),
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::Miletec.Core.Remote.RemoteBook).GetProperty("Number", bindingFlags, null, typeof(global::System.Int32), System.Array.Empty<global::System.Type>(), null)!,
                };
                properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Int32>(options, info);
            }

            {
                var info = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::Miletec.Core.Remote.RemoteBook),
                    Converter = null,
                    Getter = static obj => ((global::Miletec.Core.Remote.RemoteBook)obj).Name,
                    Setter = static (obj, value) => ((global::Miletec.Core.Remote.RemoteBook)obj).Name = value!,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = global::Localization.StringTable.GetString324(),
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::Miletec.Core.Remote.RemoteBook).GetProperty("Name", bindingFlags, null, typeof(global::System.String), System.Array.Empty<global::System.Type>(), null)!,
                };
                properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info);
                properties[1].IsGetNullable = false;
                properties[1].IsSetNullable = false;
            }

            {
                var info = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Int32>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::Miletec.Core.Remote.RemoteBook),
                    Converter = null,
                    Getter = static obj => ((global::Miletec.Core.Remote.RemoteBook)obj).ChapterCount,
                    Setter = static (obj, value) => ((global::Miletec.Core.Remote.RemoteBook)obj).ChapterCount = value!,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = global::Localization.StringTable.GetString325(),
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::Miletec.Core.Remote.RemoteBook).GetProperty("ChapterCount", bindingFlags, null, typeof(global::System.Int32), System.Array.Empty<global::System.Type>(), null)!,
                };
                properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Int32>(options, info);
            }
            return properties;
        }

        private void WriteRemoteBook(global::System.Text.Json.Utf8JsonWriter writer, global::Miletec.Core.Remote.RemoteBook? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteNumber(numberName, value.Number);
            writer.WriteString(encodedName02, value.Name);
            writer.WriteNumber(chapterCountPropertyName, value.ChapterCount);
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]? GetRemoteBookParameterInfos() => new[]
        {
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = global::Localization.StringTable.GetString323(),
                ParameterType = typeof(global::System.Int32),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = global::Localization.StringTable.GetString324(),
                ParameterType = typeof(global::System.String),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = global::Localization.StringTable.GetString325(),
                ParameterType = typeof(global::System.Int32),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
        };

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Miletec.Core.Remote.RemotePlaylist>? remotePlaylistTypeInfo;
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Miletec.Core.Remote.RemotePlaylist> RemotePlaylist
        {
            get => remotePlaylistTypeInfo ?? (remotePlaylistTypeInfo = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Miletec.Core.Remote.RemotePlaylist>)Options.GetTypeInfo(typeof(global::Miletec.Core.Remote.RemotePlaylist)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Miletec.Core.Remote.RemotePlaylist> CreateRemotePlaylistTypeInfo(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryCreateValueInfo(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Miletec.Core.Remote.RemotePlaylist>? jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Miletec.Core.Remote.RemotePlaylist>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Miletec.Core.Remote.RemotePlaylist((global::System.Int64)args[0], (global::System.String)args[1], (global::System.Int32)args[2]),
                    PropertyMetadataInitializer = _ => CreateRemotePlaylistPropertyInfos(options),
                    ConstructorParameterMetadataInitializer = GetRemotePlaylistParameterInfos,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Miletec.Core.Remote.RemotePlaylist).GetConstructor(
                        bindingFlags,
                        null,
                        new[] {
                            typeof(global::System.Int64),
                            typeof(global::System.String),
                            typeof(global::System.Int32)},
                        null)!,
                    SerializeHandler = this.WriteRemotePlaylist,
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Miletec.Core.Remote.RemotePlaylist>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CreateRemotePlaylistPropertyInfos(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];

            {
                var info = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Int64>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::Miletec.Core.Remote.RemotePlaylist),
                    Converter = null,
                    Getter = static obj => ((global::Miletec.Core.Remote.RemotePlaylist)obj).Id,
                    Setter = static (obj, value) => ((global::Miletec.Core.Remote.RemotePlaylist)obj).Id = value!,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = global::Localization.StringTable.GetString326(),
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::Miletec.Core.Remote.RemotePlaylist).GetProperty("Id", bindingFlags, null, typeof(global::System.Int64), System.Array.Empty<global::System.Type>(), null)!,
                };
                properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Int64>(options, info);
            }

            {
                var info = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::Miletec.Core.Remote.RemotePlaylist),
                    Converter = null,
                    Getter = static obj => ((global::Miletec.Core.Remote.RemotePlaylist)obj).Name,
                    Setter = static (obj, value) => ((global::Miletec.Core.Remote.RemotePlaylist)obj).Name = value!,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = global::Localization.StringTable.GetString324(),
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::Miletec.Core.Remote.RemotePlaylist).GetProperty("Name", bindingFlags, null, typeof(global::System.String), System.Array.Empty<global::System.Type>(), null)!,
                };
                properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info);
                properties[1].IsGetNullable = false;
                properties[1].IsSetNullable = false;
            }

            {
                var info = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Int32>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::Miletec.Core.Remote.RemotePlaylist),
                    Converter = null,
                    Getter = static obj => ((global::Miletec.Core.Remote.RemotePlaylist)obj).SongCount,
                    Setter = static (obj, value) => ((global::Miletec.Core.Remote.RemotePlaylist)obj).SongCount = value!,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = global::Localization.StringTable.GetString327(),
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::Miletec.Core.Remote.RemotePlaylist).GetProperty("SongCount", bindingFlags, null, typeof(global::System.Int32), System.Array.Empty<global::System.Type>(), null)!,
                };
                properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Int32>(options, info);
            }
            return properties;
        }

        private void WriteRemotePlaylist(global::System.Text.Json.Utf8JsonWriter writer, global::Miletec.Core.Remote.RemotePlaylist? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteNumber(encodedIdName, value.Id);
            writer.WriteString(encodedName02, value.Name);
            writer.WriteNumber(encodedName05, value.SongCount);
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]? GetRemotePlaylistParameterInfos() => new[]
        {
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = global::Localization.StringTable.GetString326(),
                ParameterType = typeof(global::System.Int64),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = global::Localization.StringTable.GetString324(),
                ParameterType = typeof(global::System.String),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = global::Localization.StringTable.GetString327(),
                ParameterType = typeof(global::System.Int32),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
        };

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Miletec.Core.Remote.RemoteSlide>? remoteSlideTypeInfo;
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Miletec.Core.Remote.RemoteSlide> RemoteSlide
        {
            get => remoteSlideTypeInfo ?? (remoteSlideTypeInfo = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Miletec.Core.Remote.RemoteSlide>)Options.GetTypeInfo(typeof(global::Miletec.Core.Remote.RemoteSlide)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Miletec.Core.Remote.RemoteSlide> CreateRemoteSlideTypeInfo(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryCreateValueInfo(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Miletec.Core.Remote.RemoteSlide>? jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Miletec.Core.Remote.RemoteSlide>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Miletec.Core.Remote.RemoteSlide((global::System.Int32)args[0], (global::System.String)args[1]),
                    PropertyMetadataInitializer = _ => CreateRemoteSlidePropertyInfos(options),
                    ConstructorParameterMetadataInitializer = GetRemoteSlideParameterInfos,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Miletec.Core.Remote.RemoteSlide).GetConstructor(
                        bindingFlags,
                        null,
                        new[] {
                            typeof(global::System.Int32),
                            typeof(global::System.String)},
                        null)!,
                    SerializeHandler = this.WriteRemoteSlide,
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Miletec.Core.Remote.RemoteSlide>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CreateRemoteSlidePropertyInfos(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];

            {
                var info = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Int32>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::Miletec.Core.Remote.RemoteSlide),
                    Converter = null,
                    Getter = static obj => ((global::Miletec.Core.Remote.RemoteSlide)obj).Number,
                    Setter = static (obj, value) => ((global::Miletec.Core.Remote.RemoteSlide)obj).Number = value!,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = global::Localization.StringTable.GetString323(),
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::Miletec.Core.Remote.RemoteSlide).GetProperty("Number", bindingFlags, null, typeof(global::System.Int32), System.Array.Empty<global::System.Type>(), null)!,
                };
                properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Int32>(options, info);
            }

            {
                var info = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
                {
                    IsProperty = true,
                    IsPublic = true,
                    IsVirtual = false,
                    DeclaringType = typeof(global::Miletec.Core.Remote.RemoteSlide),
                    Converter = null,
                    Getter = static obj => ((global::Miletec.Core.Remote.RemoteSlide)obj).Text,
                    Setter = static (obj, value) => ((global::Miletec.Core.Remote.RemoteSlide)obj).Text = value!,
                    IgnoreCondition = null,
                    HasJsonInclude = false,
                    IsExtensionData = false,
                    NumberHandling = null,
                    PropertyName = global::Localization.StringTable.GetString328(),
                    JsonPropertyName = null,
                    AttributeProviderFactory = static () => typeof(global::Miletec.Core.Remote.RemoteSlide).GetProperty("Text", bindingFlags, null, typeof(global::System.String), System.Array.Empty<global::System.Type>(), null)!,
                };
                properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info);
                properties[1].IsGetNullable = false;
                properties[1].IsSetNullable = false;
            }
            return properties;
        }

        private void WriteRemoteSlide(global::System.Text.Json.Utf8JsonWriter writer, global::Miletec.Core.Remote.RemoteSlide? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteNumber(numberName, value.Number);
            writer.WriteString(textName, value.Text);
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]? GetRemoteSlideParameterInfos() => new[]
        {
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = global::Localization.StringTable.GetString323(),
                ParameterType = typeof(global::System.Int32),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = global::Localization.StringTable.GetString328(),
                ParameterType = typeof(global::System.String),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
        };

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Miletec.Core.Remote.RemoteSong>? remoteSongTypeInfo;
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Miletec.Core.Remote.RemoteSong> RemoteSong
        {
            get => remoteSongTypeInfo ?? (remoteSongTypeInfo = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Miletec.Core.Remote.RemoteSong>)Options.GetTypeInfo(typeof(global::Miletec.Core.Remote.RemoteSong)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Miletec.Core.Remote.RemoteSong> CreateRemoteSongTypeInfo(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryCreateValueInfo(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Miletec.Core.Remote.RemoteSong>? jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Miletec.Core.Remote.RemoteSong>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Miletec.Core.Remote.RemoteSong((global::System.Int64)args[0], (global::System.String)args[1]),
                    PropertyMetadataInitializer = _ => GetRemoteSongProperties(options),
                    ConstructorParameterMetadataInitializer = GetRemoteSongParameters,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Miletec.Core.Remote.RemoteSong).GetConstructor(
                        bindingFlags,
                        null,
                        new[] {
                            typeof(global::System.Int64),
                            typeof(global::System.String)},
                        null)!,
                    SerializeHandler = this.SerializeRemoteSong,
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Miletec.Core.Remote.RemoteSong>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
