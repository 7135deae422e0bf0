/*
 * Supplies System.Text.Json metadata for the remote message types, a few list types and the
 * primitives they use. The explicit resolver method maps each supported type to its own creator,
 * and every creator first asks TryCreateValueInfo whether a converter registered in the options
 * handles the type. If none does, the creator falls back to built-in metadata: array metadata with
 * a write handler for the lists, or the library's stock converter for the primitives. The public
 * properties cache the metadata fetched through Options.GetTypeInfo. Once the context is bound to
 * its options, that call is answered by this resolver. Default is one shared instance built on a
 * copy of the static defaultOptions.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Localization;
using Miletec.Core.Remote;

namespace Miletec.Infrastructure {
  internal sealed partial class RemoteJsonContext:JsonSerializerContext,IJsonTypeInfoResolver {
    /// <summary>
    /// Returns converter-backed metadata when the options carry a converter for the slide list, and
    /// otherwise builds array metadata. The list gets no ObjectCreator, and its SerializeHandler is
    /// the WriteBookList overload whose parameter is IReadOnlyList&lt;RemoteSlide&gt;, picked by
    /// overload resolution against the delegate type.
    /// </summary>
    JsonTypeInfo<IReadOnlyList<RemoteSlide>> CreateSlideListInfo(JsonSerializerOptions options) {
      JsonTypeInfo<IReadOnlyList<RemoteSlide>> typeInfo;
      if (!TryCreateValueInfo<IReadOnlyList<RemoteSlide>>(options, out typeInfo)) {
        JsonCollectionInfoValues<IReadOnlyList<RemoteSlide>> collectionInfo = new JsonCollectionInfoValues<IReadOnlyList<RemoteSlide>>() {ObjectCreator = null, SerializeHandler = WriteBookList};
        typeInfo = JsonMetadataServices.CreateIEnumerableInfo<IReadOnlyList<RemoteSlide>, RemoteSlide>(options, collectionInfo);
        // A null NumberHandling sets no number handling of its own on this list, so the setting
        // comes from the options instead.
        typeInfo.NumberHandling = null;
      }
      // Set on both branches, so converter-backed and built-in metadata alike record this context
      // as their source.
      typeInfo.OriginatingResolver = this;
      return typeInfo;
    }
    /// <summary>
    /// Writes a null list as the JSON literal null rather than an empty array. Otherwise it writes
    /// one array element per slide, in list order, so two slides give an array of two objects.
    /// </summary>
    void WriteBookList(Utf8JsonWriter writer, IReadOnlyList<RemoteSlide> value) {
      if (value == null) {writer.WriteNullValue(); return;}
      writer.WriteStartArray();
      foreach (RemoteSlide element in value) {WriteRemoteSlide(writer, element);}
      writer.WriteEndArray();
    }
    /// <summary>
    /// Looks the metadata up once and stores it in the field. Later reads return the cached
    /// instance without another GetTypeInfo call.
    /// </summary>
    public JsonTypeInfo <IReadOnlyList <RemoteSong>>IReadOnlyListRemoteSong {get {return cachedSongListInfo??=(JsonTypeInfo <IReadOnlyList <RemoteSong>>)Options.GetTypeInfo(typeof(IReadOnlyList <RemoteSong>));}}
    /// <summary>
    /// Follows the same steps as the slide list. Here the WriteBookList overload chosen is the one
    /// taking IReadOnlyList&lt;RemoteSong&gt;.
    /// </summary>
    JsonTypeInfo<IReadOnlyList<RemoteSong>> CreateSongListInfo(JsonSerializerOptions options) {
      JsonTypeInfo<IReadOnlyList<RemoteSong>> typeInfo;
      if (!TryCreateValueInfo<IReadOnlyList<RemoteSong>>(options, out typeInfo)) {
        JsonCollectionInfoValues<IReadOnlyList<RemoteSong>> collectionInfo = new JsonCollectionInfoValues<IReadOnlyList<RemoteSong>>() {ObjectCreator = null, SerializeHandler = WriteBookList};
        typeInfo = JsonMetadataServices.CreateIEnumerableInfo<IReadOnlyList<RemoteSong>, RemoteSong>(options, collectionInfo);
        typeInfo.NumberHandling = null;
      }
      typeInfo.OriginatingResolver = this;
      return typeInfo;
    }
    /// <summary>
    /// Serializes songs the same way slides are: null becomes null, and anything else becomes an
    /// array in enumeration order.
    /// </summary>
    void WriteBookList(Utf8JsonWriter writer, IReadOnlyList<RemoteSong> value) {
      if (value == null) {writer.WriteNullValue(); return;}
      writer.WriteStartArray();
      foreach (RemoteSong element in value) {SerializeRemoteSong(writer, element);}
      writer.WriteEndArray();
    }
    /// <summary>
    /// Caches the verse-list metadata on first access.
    /// </summary>
    public JsonTypeInfo <IReadOnlyList <RemoteVerse>>IReadOnlyListRemoteVerse {get {return cachedVerseListInfo??=(JsonTypeInfo <IReadOnlyList <RemoteVerse>>)Options.GetTypeInfo(typeof(IReadOnlyList <RemoteVerse>));}}
    /// <summary>
    /// Works like the other list creators, bound to the WriteBookList overload that takes
    /// IReadOnlyList&lt;RemoteVerse&gt;.
    /// </summary>
    JsonTypeInfo<IReadOnlyList<RemoteVerse>> CreateVerseListInfo(JsonSerializerOptions options) {
      JsonTypeInfo<IReadOnlyList<RemoteVerse>> typeInfo;
      if (!TryCreateValueInfo<IReadOnlyList<RemoteVerse>>(options, out typeInfo)) {
        JsonCollectionInfoValues<IReadOnlyList<RemoteVerse>> collectionInfo = new JsonCollectionInfoValues<IReadOnlyList<RemoteVerse>>() {ObjectCreator = null, SerializeHandler = WriteBookList};
        typeInfo = JsonMetadataServices.CreateIEnumerableInfo<IReadOnlyList<RemoteVerse>, RemoteVerse>(options, collectionInfo);
        typeInfo.NumberHandling = null;
      }
      typeInfo.OriginatingResolver = this;
      return typeInfo;
    }
    /// <summary>
    /// Writes a null verse list as null, and otherwise writes an array with one entry per verse.
    /// </summary>
    void WriteBookList(Utf8JsonWriter writer, IReadOnlyList<RemoteVerse> value) {
      if (value == null) {writer.WriteNullValue(); return;}
      writer.WriteStartArray();
      foreach (RemoteVerse element in value) {SerializeRemoteVerse(writer, element);}
      writer.WriteEndArray();
    }
    public JsonTypeInfo<int>IntInfo {get {return cachedIntInfo??=(JsonTypeInfo<int>)Options.GetTypeInfo(typeof(int));}}
    /// <summary>
    /// Uses the library's built-in Int32 converter unless the options hold a converter that claims
    /// int.
    /// </summary>
    JsonTypeInfo<int> CreateIntInfo(JsonSerializerOptions options) {
      JsonTypeInfo<int> typeInfo;
      if (!TryCreateValueInfo<int>(options, out typeInfo)) {
        typeInfo = JsonMetadataServices.CreateValueInfo<int>(options, JsonMetadataServices.Int32Converter);
      }
      typeInfo.OriginatingResolver = this;
      return typeInfo;
    }
    public JsonTypeInfo<int?>NullableInt32 {get {return cachedNullableIntInfo??=(JsonTypeInfo<int?>)Options.GetTypeInfo(typeof(int?));}}
    /// <summary>
    /// Without a custom converter for int?, this creator asks the library for a nullable converter
    /// over int built from the options. It does not use a fixed built-in converter.
    /// </summary>
    JsonTypeInfo<int?> CreateNullableIntInfo(JsonSerializerOptions options) {
      JsonTypeInfo<int?> typeInfo;
      if (!TryCreateValueInfo<int?>(options, out typeInfo)) {
        JsonConverter converter = JsonMetadataServices.GetNullableConverter<int>(options);
        typeInfo = JsonMetadataServices.CreateValueInfo<int?>(options, converter);
      }
      typeInfo.OriginatingResolver = this;
      return typeInfo;
    }
    public JsonTypeInfo<long>LongInfo {get {return cachedLongInfo??=(JsonTypeInfo<long>)Options.GetTypeInfo(typeof(long));}}
    /// <summary>
    /// Follows the same steps as the int creator, with the built-in Int64 converter as the
    /// fallback.
    /// </summary>
    JsonTypeInfo<long> CreateLongInfo(JsonSerializerOptions options) {
      JsonTypeInfo<long> typeInfo;
      if (!TryCreateValueInfo<long>(options, out typeInfo)) {
        typeInfo = JsonMetadataServices.CreateValueInfo<long>(options, JsonMetadataServices.Int64Converter);
      }
      typeInfo.OriginatingResolver = this;
      return typeInfo;
    }
    public JsonTypeInfo<long?>NullableInt64 {get {return cachedNullableLongInfo??=(JsonTypeInfo<long?>)Options.GetTypeInfo(typeof(long?));}}
    /// <summary>
    /// Mirrors the nullable int creator for long?.
    /// </summary>
    JsonTypeInfo<long?> CreateNullableLongInfo(JsonSerializerOptions options) {
      JsonTypeInfo<long?> typeInfo;
      if (!TryCreateValueInfo<long?>(options, out typeInfo)) {
        JsonConverter converter = JsonMetadataServices.GetNullableConverter<long>(options);
        typeInfo = JsonMetadataServices.CreateValueInfo<long?>(options, converter);
      }
      typeInfo.OriginatingResolver = this;
      return typeInfo;
    }
    public JsonTypeInfo<string>String {get {return cachedStringInfo??=(JsonTypeInfo<string>)Options.GetTypeInfo(typeof(string));}}
    /// <summary>
    /// Converters in the options take precedence over the built-in string converter.
    /// </summary>
    JsonTypeInfo<string> CreateStringInfo(JsonSerializerOptions options) {
      JsonTypeInfo<string> typeInfo;
      if (!TryCreateValueInfo<string>(options, out typeInfo)) {
        typeInfo = JsonMetadataServices.CreateValueInfo<string>(options, JsonMetadataServices.StringConverter);
      }
      typeInfo.OriginatingResolver = this;
      return typeInfo;
    }
    /// <summary>
    /// Every caller of Default gets the same static instance.
    /// </summary>
    public static RemoteJsonContext Default {get {return instance;}}
    protected override JsonSerializerOptions GeneratedSerializerOptions {get {return generatedOptions;}}
    /// <summary>
    /// Reads the static defaultOptions. That field is declared earlier in the class than instance,
    /// so it is already set when the instance field of Default is initialized.
    /// </summary>
    readonly JsonSerializerOptions generatedOptions=defaultOptions;
    /// <summary>
    /// Passes null to the base, leaving the choice of options to JsonSerializerContext.
    /// </summary>
    public RemoteJsonContext()
      :base (null){
    }
    /// <summary>
    /// Binds this context to the given options, so their Converters list is what TryCreateValueInfo
    /// searches.
    /// </summary>
    public RemoteJsonContext (JsonSerializerOptions options)
      :base (options){
    }
    /// <summary>
    /// Returns true with converter-backed metadata when some converter in options.Converters
    /// handles the type. Otherwise it returns false with null, and the caller builds its default
    /// metadata.
    /// </summary>
    static bool TryCreateValueInfo<TJsonMetadataType>(JsonSerializerOptions options, out JsonTypeInfo<TJsonMetadataType> typeInfo) {
      JsonConverter converter = FindConverter(typeof(TJsonMetadataType), options);
      if (converter != null) {
        typeInfo = JsonMetadataServices.CreateValueInfo<TJsonMetadataType>(options, converter);
        return true;
      }
      typeInfo = null;
      return false;
    }
    /// <summary>
    /// Scans the converters in list order and skips null entries, and the first converter whose
    /// CanConvert accepts the type wins. For example, with the list [null, A, B], where only B
    /// accepts the type, it returns B. The check is already made here, so ResolveConverter is
    /// called with validation off.
    /// </summary>
    static JsonConverter FindConverter(Type type, JsonSerializerOptions options) {
      for (int i = 0; i < options.Converters.Count; i++) {
        JsonConverter converter = options.Converters[i];
        if (converter != null && converter.CanConvert(type)) {
          return ResolveConverter(type, converter, options, false);
        }
      }
      return null;
    }
    /// <summary>
    /// Expands a converter factory into the concrete converter for the type. It throws
    /// InvalidOperationException when validation is on and the converter rejects the type, and when
    /// the factory returns null or another factory. Each message is formatted with the offending
    /// converter or factory type, plus the target type in the first case.
    /// </summary>
    static JsonConverter ResolveConverter(Type type, JsonConverter converter, JsonSerializerOptions options, bool validateCanConvert = true) {
      if (validateCanConvert && !converter.CanConvert(type)) {
        throw new InvalidOperationException(string.Format(StringTable.GetString021(), converter.GetType(), type));
      }
      if (converter is JsonConverterFactory factory) {
        converter = factory.CreateConverter(type, options);
        if (converter == null || converter is JsonConverterFactory) {
          throw new InvalidOperationException(string.Format(StringTable.GetString022(), factory.GetType()));
        }
      }
      return converter;
    }
    /// <summary>
    /// Uses TryGetTypeInfo, so an unsupported type yields null instead of an exception.
    /// </summary>
    public override JsonTypeInfo GetTypeInfo (Type type) {JsonTypeInfo typeInfo;Options.TryGetTypeInfo (type, out typeInfo);return typeInfo;}
    /// <summary>
    /// Matches exact types only, so order makes no difference and every type not listed returns
    /// null. For example, List&lt;RemoteSong&gt; is not answered by the
    /// IReadOnlyList&lt;RemoteSong&gt; entry, and int and int? each need their own entry.
    /// </summary>
    JsonTypeInfo IJsonTypeInfoResolver.GetTypeInfo (Type type, JsonSerializerOptions options) {
      if (type == typeof (bool)) {return CreateBooleanTypeInfo (options);}
      if (type == typeof (RemoteBook)) {return CreateRemoteBookTypeInfo (options);}
      if (type == typeof (RemotePlaylist)) {return CreateRemotePlaylistTypeInfo (options);}
      if (type == typeof (RemoteSlide)) {return CreateRemoteSlideTypeInfo (options);}
      if (type == typeof (RemoteSong)) {return CreateRemoteSongTypeInfo (options);}
      if (type == typeof (RemoteVerse)) {return CreateRemoteVerseTypeInfo (options);}
      if (type == typeof (BookListing)) {return CreateBooksMessageTypeInfo (options);}
      if (type == typeof (ChapterMessage)) {return CreateChapterMessageTypeInfo (options);}
      if (type == typeof (BookSummary)) {return CreateVerseQueryInfo (options);}
      if (type == typeof (BookReference)) {return CreateNoticeInfo (options);}
      if (type == typeof (KeyRequest)) {return CreatePairRequestInfo (options);}
      if (type == typeof (ReadingStatus)) {return CreatePairResponseInfo (options);}
      if (type == typeof (SerializedModelTwo)) {return CreatePlaylistMessageInfo (options);}
      if (type == typeof (PlaylistCollection)) {return CreatePlaylistsMessageInfo (options);}
      if (type == typeof (PartialVerseQuery)) {return CreateRemoteRequestInfo (options);}
      if (type == typeof (SongGroup)) {return CreateSongListTypeInfo (options);}
      if (type == typeof (BookContent)) {return CreateStateTypeInfo (options);}
      if (type == typeof (ChapterContent)) {return CreateVerseResultInfo (options);}
      if (type == typeof (IReadOnlyList <RemoteBook>)) {return CreateBookListInfo (options);}
      if (type == typeof (IReadOnlyList <RemotePlaylist>)) {return CreatePlaylistListInfo (options);}
      if (type == typeof (IReadOnlyList <RemoteSlide>)) {return CreateSlideListInfo (options);}
      if (type == typeof (IReadOnlyList <RemoteSong>)) {return CreateSongListInfo (options);}
      if (type == typeof (IReadOnlyList <RemoteVerse>)) {return CreateVerseListInfo (options);}
      if (type == typeof (int)) {return CreateIntInfo (options);}
      if (type == typeof (int ?)) {return CreateNullableIntInfo (options);}
      if (type == typeof (long)) {return CreateLongInfo (options);}
      if (type == typeof (long ?)) {return CreateNullableLongInfo (options);}
      if (type == typeof (string)) {return CreateStringInfo (options);}
      return null;
    }
    /// <summary>
    /// Sets camel-case property names and writes every property, nulls included, since
    /// DefaultIgnoreCondition is Never. Reading rejects trailing commas and comments, and fails on
    /// JSON members that map to no property.
    /// </summary>
    static readonly JsonSerializerOptions defaultOptions=new JsonSerializerOptions{AllowTrailingCommas=false,DefaultIgnoreCondition=JsonIgnoreCondition.Never,PropertyNamingPolicy=JsonNamingPolicy.CamelCase,ReadCommentHandling=JsonCommentHandling.Disallow,UnmappedMemberHandling=JsonUnmappedMemberHandling.Disallow};
    /// <summary>
    /// Builds Default from a copy of defaultOptions, so binding the context changes only the copy
    /// and never the static defaultOptions object itself.
    /// </summary>
    static readonly RemoteJsonContext instance=new RemoteJsonContext(new JsonSerializerOptions(defaultOptions));
    /// <summary>
    /// Each property name is encoded once, when the class initializes, with the default encoder,
    /// and the writers reuse the stored JsonEncodedText values.
    /// </summary>
    static readonly JsonEncodedText numberName=JsonEncodedText.Encode(StringTable.GetString352(), encoder: null);
    static readonly JsonEncodedText encodedName02=JsonEncodedText.Encode(StringTable.GetString353(), encoder: null);
    static readonly JsonEncodedText chapterCountPropertyName=JsonEncodedText.Encode(StringTable.GetString354(), encoder: null);
    static readonly JsonEncodedText encodedIdName=JsonEncodedText.Encode(StringTable.GetString355(), encoder: null);
    static readonly JsonEncodedText encodedName05=JsonEncodedText.Encode(StringTable.GetString356(), encoder: null);
    static readonly JsonEncodedText textName=JsonEncodedText.Encode(StringTable.GetString357(), encoder: null);
    static readonly JsonEncodedText titleName=JsonEncodedText.Encode(StringTable.GetString358(), encoder: null);
    static readonly JsonEncodedText bookName=JsonEncodedText.Encode(StringTable.GetString359(), encoder: null);
    static readonly JsonEncodedText chapterName=JsonEncodedText.Encode(StringTable.GetString360(), encoder: null);
    static readonly JsonEncodedText encodedName10=JsonEncodedText.Encode(StringTable.GetString361(), encoder: null);
    static readonly JsonEncodedText typeName=JsonEncodedText.Encode(StringTable.GetString362(), encoder: null);
    static readonly JsonEncodedText booksName=JsonEncodedText.Encode(StringTable.GetString363(), encoder: null);
    static readonly JsonEncodedText encodedBookName=JsonEncodedText.Encode(StringTable.GetString364(), encoder: null);
    static readonly JsonEncodedText encodedName14=JsonEncodedText.Encode(StringTable.GetString365(), encoder: null);
    static readonly JsonEncodedText encodedName15=JsonEncodedText.Encode(StringTable.GetString366(), encoder: null);
    static readonly JsonEncodedText encodedGo=JsonEncodedText.Encode(StringTable.GetString367(), encoder: null);
    static readonly JsonEncodedText encodedName17=JsonEncodedText.Encode(StringTable.GetString368(), encoder: null);
    static readonly JsonEncodedText encodedHint=JsonEncodedText.Encode(StringTable.GetString369(), encoder: null);
    static readonly JsonEncodedText encodedName19=JsonEncodedText.Encode(StringTable.GetString370(), encoder: null);
    static readonly JsonEncodedText encodedName20=JsonEncodedText.Encode(StringTable.GetString371(), encoder: null);
    static readonly JsonEncodedText encodedName21=JsonEncodedText.Encode(StringTable.GetString372(), encoder: null);
    static readonly JsonEncodedText encodedName22=JsonEncodedText.Encode(StringTable.GetString373(), encoder: null);
    static readonly JsonEncodedText encodedName23=JsonEncodedText.Encode(StringTable.GetString374(), encoder: null);
    static readonly JsonEncodedText encodedDoName=JsonEncodedText.Encode(StringTable.GetString375(), encoder: null);
    static readonly JsonEncodedText encodedName25=JsonEncodedText.Encode(StringTable.GetString376(), encoder: null);
    static readonly JsonEncodedText encodedName26=JsonEncodedText.Encode(StringTable.GetString377(), encoder: null);
    static readonly JsonEncodedText countName=JsonEncodedText.Encode(StringTable.GetString378(), encoder: null);
    static readonly JsonEncodedText encodedName28=JsonEncodedText.Encode(StringTable.GetString379(), encoder: null);
    static readonly JsonEncodedText encodedName29=JsonEncodedText.Encode(StringTable.GetString380(), encoder: null);
  }
}
