#nullable enable
namespace Miletec.Infrastructure
{
    internal sealed partial class RemoteJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CreateSlideMessageProperties(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] propertyInfos = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[8];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::BookContent),
                Converter = null,
                Getter = static obj => ((global::BookContent)obj).Type,
                Setter = static (obj, value) => ((global::BookContent)obj).Type = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = global::Localization.StringTable.GetString333(),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::BookContent).GetProperty("Type", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, null, typeof(global::System.String), global::System.Type.EmptyTypes, null),
            };
            propertyInfos[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info0);
            propertyInfos[0].IsGetNullable = false;
            propertyInfos[0].IsSetNullable = false;
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Boolean>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::BookContent),
                Converter = null,
                Getter = static obj => ((global::BookContent)obj).Live,
                Setter = static (obj, value) => ((global::BookContent)obj).Live = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = global::Localization.StringTable.GetString347(),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::BookContent).GetProperty("Live", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, null, typeof(global::System.Boolean), global::System.Type.EmptyTypes, null),
            };
            propertyInfos[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Boolean>(options, info1);
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::BookContent),
                Converter = null,
                Getter = static obj => ((global::BookContent)obj).Kind,
                Setter = static (obj, value) => ((global::BookContent)obj).Kind = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = global::Localization.StringTable.GetString348(),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::BookContent).GetProperty("Kind", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, null, typeof(global::System.String), global::System.Type.EmptyTypes, null),
            };
            propertyInfos[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info2);
            propertyInfos[2].IsGetNullable = false;
            propertyInfos[2].IsSetNullable = false;
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::BookContent),
                Converter = null,
                Getter = static obj => ((global::BookContent)obj).Title,
                Setter = static (obj, value) => ((global::BookContent)obj).Title = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = global::Localization.StringTable.GetString329(),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::BookContent).GetProperty("Title", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, null, typeof(global::System.String), global::System.Type.EmptyTypes, null),
            };
            propertyInfos[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info3);
            propertyInfos[3].IsGetNullable = false;
            propertyInfos[3].IsSetNullable = false;
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Int32>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::BookContent),
                Converter = null,
                Getter = static obj => ((global::BookContent)obj).Number,
                Setter = static (obj, value) => ((global::BookContent)obj).Number = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = global::Localization.StringTable.GetString323(),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::BookContent).GetProperty("Number", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, null, typeof(global::System.Int32), global::System.Type.EmptyTypes, null),
            };
            propertyInfos[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Int32>(options, info4);
            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Int32>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::BookContent),
                Converter = null,
                Getter = static obj => ((global::BookContent)obj).Count,
                Setter = static (obj, value) => ((global::BookContent)obj).Count = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = global::Localization.StringTable.GetString349(),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::BookContent).GetProperty("Count", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, null, typeof(global::System.Int32), global::System.Type.EmptyTypes, null),
            };
            propertyInfos[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Int32>(options, info5);
            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::BookContent),
                Converter = null,
                Getter = static obj => ((global::BookContent)obj).Text,
                Setter = static (obj, value) => ((global::BookContent)obj).Text = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = global::Localization.StringTable.GetString328(),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::BookContent).GetProperty("Text", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, null, typeof(global::System.String), global::System.Type.EmptyTypes, null),
            };
            propertyInfos[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info6);
            propertyInfos[6].IsGetNullable = false;
            propertyInfos[6].IsSetNullable = false;
            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemoteSlide>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::BookContent),
                Converter = null,
                Getter = static obj => ((global::BookContent)obj).Slides,
                Setter = static (obj, value) => ((global::BookContent)obj).Slides = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = global::Localization.StringTable.GetString350(),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::BookContent).GetProperty("Slides", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, null, typeof(global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemoteSlide>), global::System.Type.EmptyTypes, null),
            };
            propertyInfos[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemoteSlide>>(options, info7);
            propertyInfos[7].IsGetNullable = false;
            propertyInfos[7].IsSetNullable = false;
            return propertyInfos;
        }

        private void WriteSlideMessage(global::System.Text.Json.Utf8JsonWriter writer, global::BookContent value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();
            writer.WriteString(typeName, value.Type);
            writer.WriteBoolean(encodedName25, value.Live);
            writer.WriteString(encodedName26, value.Kind);
            writer.WriteString(titleName, value.Title);
            writer.WriteNumber(numberName, value.Number);
            writer.WriteNumber(countName, value.Count);
            writer.WriteString(textName, value.Text);
            writer.WritePropertyName(encodedName28);
            this.WriteBookList(writer, value.Slides);
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] CreateSlideMessageParameters()
        {
            return new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
            {
                new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
                {
                    Name = global::Localization.StringTable.GetString333(),
                    ParameterType = typeof(global::System.String),
                    Position = 0,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
                {
                    Name = global::Localization.StringTable.GetString347(),
                    ParameterType = typeof(global::System.Boolean),
                    Position = 1,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
                {
                    Name = global::Localization.StringTable.GetString348(),
                    ParameterType = typeof(global::System.String),
                    Position = 2,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
                {
                    Name = global::Localization.StringTable.GetString329(),
                    ParameterType = typeof(global::System.String),
                    Position = 3,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
                {
                    Name = global::Localization.StringTable.GetString323(),
                    ParameterType = typeof(global::System.Int32),
                    Position = 4,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
                {
                    Name = global::Localization.StringTable.GetString349(),
                    ParameterType = typeof(global::System.Int32),
                    Position = 5,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
                {
                    Name = global::Localization.StringTable.GetString328(),
                    ParameterType = typeof(global::System.String),
                    Position = 6,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
                {
                    Name = global::Localization.StringTable.GetString350(),
                    ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemoteSlide>),
                    Position = 7,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
            };
        }
        /// <summary>
        /// Defines the source generated JSON serialization contract for the given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ChapterContent> VersesMessage
        {
            get => verseResultInfo ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ChapterContent>)Options.GetTypeInfo(typeof(global::ChapterContent));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ChapterContent> CreateVerseResultInfo(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryCreateValueInfo<global::ChapterContent>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ChapterContent> typeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ChapterContent>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::ChapterContent(((global::System.String)args[0]), ((global::System.String)args[1]), ((global::System.Int32)args[2]), ((global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemoteVerse>)args[3])),
                    PropertyMetadataInitializer = _ => CreateVerseResultProperties(options),
                    ConstructorParameterMetadataInitializer = CreateVerseResultParameters,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ChapterContent).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, new[] { typeof(global::System.String), typeof(global::System.String), typeof(global::System.Int32), typeof(global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemoteVerse>) }, modifiers: null),
                    SerializeHandler = WriteVerseResult,
                };
                typeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::ChapterContent>(options, objectInfo);
                typeInfo.NumberHandling = null;
            }
            typeInfo.OriginatingResolver = this;
            return typeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CreateVerseResultProperties(global::System.Text.Json.JsonSerializerOptions options)
        {
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] propertyInfos = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[4];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ChapterContent),
                Converter = null,
                Getter = static obj => ((global::ChapterContent)obj).Type,
                Setter = static (obj, value) => ((global::ChapterContent)obj).Type = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = global::Localization.StringTable.GetString333(),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ChapterContent).GetProperty("Type", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, null, typeof(global::System.String), global::System.Type.EmptyTypes, null),
            };
            propertyInfos[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info0);
            propertyInfos[0].IsGetNullable = false;
            propertyInfos[0].IsSetNullable = false;
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ChapterContent),
                Converter = null,
                Getter = static obj => ((global::ChapterContent)obj).Query,
                Setter = static (obj, value) => ((global::ChapterContent)obj).Query = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = global::Localization.StringTable.GetString337(),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ChapterContent).GetProperty("Query", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, null, typeof(global::System.String), global::System.Type.EmptyTypes, null),
            };
            propertyInfos[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info1);
            propertyInfos[1].IsGetNullable = false;
            propertyInfos[1].IsSetNullable = false;
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Int32>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ChapterContent),
                Converter = null,
                Getter = static obj => ((global::ChapterContent)obj).Total,
                Setter = static (obj, value) => ((global::ChapterContent)obj).Total = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = global::Localization.StringTable.GetString351(),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ChapterContent).GetProperty("Total", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, null, typeof(global::System.Int32), global::System.Type.EmptyTypes, null),
            };
            propertyInfos[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Int32>(options, info2);
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemoteVerse>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ChapterContent),
                Converter = null,
                Getter = static obj => ((global::ChapterContent)obj).Verses,
                Setter = static (obj, value) => ((global::ChapterContent)obj).Verses = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = global::Localization.StringTable.GetString336(),
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ChapterContent).GetProperty("Verses", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, null, typeof(global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemoteVerse>), global::System.Type.EmptyTypes, null),
            };
            propertyInfos[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemoteVerse>>(options, info3);
            propertyInfos[3].IsGetNullable = false;
            propertyInfos[3].IsSetNullable = false;
            return propertyInfos;
        }

        private void WriteVerseResult(global::System.Text.Json.Utf8JsonWriter writer, global::ChapterContent value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();
            writer.WriteString(typeName, value.Type);
            writer.WriteString(encodedName15, value.Query);
            writer.WriteNumber(encodedName29, value.Total);
            writer.WritePropertyName(encodedName14);
            this.WriteBookList(writer, value.Verses);
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] CreateVerseResultParameters()
        {
            return new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
            {
                new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
                {
                    Name = global::Localization.StringTable.GetString333(),
                    ParameterType = typeof(global::System.String),
                    Position = 0,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
                {
                    Name = global::Localization.StringTable.GetString337(),
                    ParameterType = typeof(global::System.String),
                    Position = 1,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
                {
                    Name = global::Localization.StringTable.GetString351(),
                    ParameterType = typeof(global::System.Int32),
                    Position = 2,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
                {
                    Name = global::Localization.StringTable.GetString336(),
                    ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemoteVerse>),
                    Position = 3,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
            };
        }
        /// <summary>
        /// Defines the source generated JSON serialization contract for the given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemoteBook>> IReadOnlyListRemoteBook
        {
            get => bookListInfo ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemoteBook>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemoteBook>));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemoteBook>> CreateBookListInfo(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryCreateValueInfo<global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemoteBook>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemoteBook>> typeInfo))
            {
                var collectionInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemoteBook>>
                {
                    ObjectCreator = null,
                    SerializeHandler = WriteBookList,
                };
                typeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemoteBook>, global::Miletec.Core.Remote.RemoteBook>(options, collectionInfo);
                typeInfo.NumberHandling = null;
            }
            typeInfo.OriginatingResolver = this;
            return typeInfo;
        }

        private void WriteBookList(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemoteBook> value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            foreach (global::Miletec.Core.Remote.RemoteBook item in value)
            {
                this.WriteRemoteBook(writer, item);
            }
            writer.WriteEndArray();
        }
        /// <summary>
        /// Defines the source generated JSON serialization contract for the given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemotePlaylist>> IReadOnlyListRemotePlaylist
        {
            get => playlistListInfo ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemotePlaylist>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemotePlaylist>));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemotePlaylist>> CreatePlaylistListInfo(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryCreateValueInfo<global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemotePlaylist>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemotePlaylist>> typeInfo))
            {
                var collectionInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemotePlaylist>>
                {
                    ObjectCreator = null,
                    SerializeHandler = WriteBookList,
                };
                typeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemotePlaylist>, global::Miletec.Core.Remote.RemotePlaylist>(options, collectionInfo);
                typeInfo.NumberHandling = null;
            }
            typeInfo.OriginatingResolver = this;
            return typeInfo;
        }

        private void WriteBookList(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemotePlaylist> value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            foreach (global::Miletec.Core.Remote.RemotePlaylist item in value)
            {
                this.WriteRemotePlaylist(writer, item);
            }
            writer.WriteEndArray();
        }
        /// <summary>
        /// Defines the source generated JSON serialization contract for the given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemoteSlide>> IReadOnlyListRemoteSlide
        {
            get => slideListInfo ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemoteSlide>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.IReadOnlyList<global::Miletec.Core.Remote.RemoteSlide>));
        }
    }
}
