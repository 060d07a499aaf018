// SolJSON's parser and mapper on the replies the server sends and on malformed text;
// CYDAVIK_PlayListItem.Update in both forms.
using System;
using System.Collections.Generic;
using CYDAVIK_Json;
using SolJSON.Convert;
using SolJSON.Convert.JSHelper;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Exercises SolJSON's JsonConverter on the reply shapes mapped into the CYDAVIK_ types, its
    /// printer, its rejection of bad text, and both Update overloads of CYDAVIK_PlayListItem; none
    /// of these tests start the app.
    /// </summary>
    public class JsonTests
    {
        [Fact]
        public void MapsTheServersReplies()
        {
            // An error reply maps its two keys straight onto CYDAVIK_Message's type and content
            // fields, with the non-ASCII text kept as is.
            CYDAVIK_Message login = JsonConverter.ToObject<CYDAVIK_Message>("{\"type\":\"error\",\"content\":\"用户名或密码错误\"}");
            Assert.Equal("error", login.type);
            Assert.Equal("用户名或密码错误", login.content);

            // The refusal of a member request: extra keys are ignored by each reader.
            string refusal = "{\"code\":0,\"type\":\"error\",\"content\":\"请先登录\",\"message\":{\"type\":\"error\",\"content\":\"请先登录\"}}";
            Assert.Equal("请先登录", JsonConverter.ToObject<CYDAVIK_Message>(refusal).content);
            // The same text read as a package: code 0 and the nested message object map, and data,
            // absent from the text, stays null.
            CYDAVIK_MessagePackage pack = JsonConverter.ToObject<CYDAVIK_MessagePackage>(refusal);
            Assert.Equal(0, pack.code);
            Assert.Equal("请先登录", pack.message.content);
            Assert.Null(pack.data);

            // Leading and trailing whitespace, spaces around the colon and comma, and escaped
            // slashes are all accepted; each "\/" in data reads back as "/".
            pack = JsonConverter.ToObject<CYDAVIK_MessagePackage>(" {\n \"code\" : 1 , \"message\":{\"type\":\"success\",\"content\":\"ok\"},\"data\":\"http:\\/\\/h\\/upload\\/a.png\"}\r\n");
            Assert.Equal(1, pack.code);
            Assert.Equal("success", pack.message.type);
            Assert.Equal("http://h/upload/a.png", pack.data);

            // A query page: nested arrays of objects map into the page list and into each item's
            // product and materials lists, and a JSON null for a string becomes a null reference.
            CYDAVIK_QHPackage qh = JsonConverter.ToObject<CYDAVIK_QHPackage>(
                "{\"message\":{\"type\":\"success\",\"content\":\"查询成功\"},\"total\":2,\"currentPlayList\":6,\"page\":[" +
                "{\"id\":3,\"name\":\"a\\\"b\\\\c\\u4e2d\\n\",\"remark\":null,\"product\":[{\"id\":1,\"sn\":\"cube\",\"name\":\"Cube\",\"type\":1,\"image\":\"i.png\",\"mediumImage\":\"m.png\",\"path\":\"p.zip\"}]," +
                "\"materials\":[{\"id\":7,\"name\":\"m\",\"type\":\"sound\",\"path\":\"s.wav\",\"fileSize\":12345678901}]},{\"id\":4,\"name\":\"e\",\"remark\":\"\",\"product\":[],\"materials\":[]}]}");
            Assert.Equal(2, qh.total);
            // currentPlayList is compared as a long (6L), not an int.
            Assert.Equal(6L, qh.currentPlayList);
            Assert.Equal(2, qh.page.Count);
            CYDAVIK_PlayListItem item = qh.page[0];
            Assert.Equal(3, item.id);
            Assert.Equal("a\"b\\c中\n", item.name);
            Assert.Null(item.remark);
            Assert.Equal("cube", item.product[0].sn);
            Assert.Equal("i.png", item.product[0].image);
            Assert.Equal("sound", item.materials[0].type);
            // 12345678901 is beyond int's range, so this holds only because fileSize reads the
            // full 64-bit value.
            Assert.Equal(12345678901L, item.materials[0].fileSize);
            // An empty JSON array gives an empty list, not null.
            Assert.Empty(qh.page[1].product);
            // is_update is not in the text, so it keeps its default false; only Update sets it.
            Assert.False(item.is_update);

            CYDAVIK_ModelPackage models = JsonConverter.ToObject<CYDAVIK_ModelPackage>(
                "{\"code\":1,\"total\":1,\"page\":[{\"id\":9,\"sn\":\"s\",\"name\":\"n\",\"type\":3,\"image\":\"x\",\"mediumImage\":\"y\",\"path\":\"z\"}]}");
            Assert.Equal(3, models.page[0].type);
            Assert.Equal("y", models.page[0].mediumImage);

            // mask is a JSON string, so it maps as the string "0", not as a number.
            CYDAVIK_VersionPackage version = JsonConverter.ToObject<CYDAVIK_VersionPackage>("{\"code\":1,\"data\":{\"uri\":\"u\",\"number\":2,\"mask\":\"0\"}}");
            Assert.Equal(2, version.data.number);
            Assert.Equal("0", version.data.mask);

            // A member without a profile yet: data null leaves the reference empty.
            Assert.Null(JsonConverter.ToObject<CYDAVIK_MemberPackage>("{\"code\":0,\"data\":null}").data);
        }

        [Fact]
        public void PrintsValuesAsJsonText()
        {
            // Compact text round-trips exactly: number forms such as -2.5e3, the literals, the
            // escapes and an empty array all print back as written.
            string text = "{\"a\":[1,-2.5e3,true,false,null],\"b\":{\"c\":\"x\\\"y\\\\z\\n\"},\"d\":[]}";
            Assert.Equal(text, JsonConverter.ToJsonObject(text).ToString());
            // A struct's own-type property (DateTime.Date) is left out; the others print.
            Assert.Contains("\"Year\":2020", JsonConverter.ToJSON(new { at = new DateTime(2020, 1, 2) }));
        }

        /// <summary>
        /// Each input must both make ToObject return null and make JsonToJsonObject.Parse throw
        /// FormatException; the cases cover null, blank and non-JSON text, missing values, trailing
        /// commas, a missing colon, single quotes, trailing text, unterminated strings, bad
        /// literals, a leading zero, a bare minus, a dot with no digits, unknown and short escapes,
        /// and a raw newline inside a string.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("")]
        [InlineData("   ")]
        [InlineData("<html>502 Bad Gateway</html>")]
        [InlineData("{")]
        [InlineData("{\"type\":}")]
        [InlineData("{\"type\":\"a\",}")]
        [InlineData("{\"type\" \"a\"}")]
        [InlineData("{'type':'a'}")]
        [InlineData("{\"type\":\"a\"}x")]
        [InlineData("{\"type\":\"a")]
        [InlineData("[1,]")]
        [InlineData("[1 2]")]
        [InlineData("tru")]
        [InlineData("01")]
        [InlineData("-")]
        [InlineData("1.")]
        [InlineData("\"\\x\"")]
        [InlineData("\"\\u12\"")]
        [InlineData("\"a\nb\"")]
        public void MalformedTextGivesNull(string text)
        {
            // ToObject reports bad text by returning null, while the lower-level Parse throws.
            Assert.Null(JsonConverter.ToObject<CYDAVIK_Message>(text));
            Assert.Throws<FormatException>(() => JsonToJsonObject.Parse(text));
        }

        /// <summary>
        /// A product with the fixed id 1 and the given image, enough for Update to replace or keep
        /// the image.
        /// </summary>
        static CYDAVIK_Product Product(string image)
        {
            return new CYDAVIK_Product { id = 1, image = image };
        }

        [Fact]
        public void PlayListItemUpdateKeepsTheEntryAndFlagsIt()
        {
            CYDAVIK_PlayListItem known = new CYDAVIK_PlayListItem { id = 5, name = "old", remark = "r", product = new List<CYDAVIK_Product> { Product("a.png") } };
            CYDAVIK_PlayListItem newer = new CYDAVIK_PlayListItem { id = 5, name = "new", remark = "r2", product = new List<CYDAVIK_Product> { Product("b.png") }, materials = new List<CYDAVIK_Component> { new CYDAVIK_Component { id = 7 } } };
            // Update(newer) takes name, remark, product and materials from newer, while id stays 5
            // and is_update is set.
            known.Update(newer);
            Assert.Equal(5, known.id);
            Assert.Equal("new", known.name);
            Assert.Equal("r2", known.remark);
            Assert.Equal("b.png", known.product[0].image);
            Assert.Equal(7, known.materials[0].id);
            Assert.True(known.is_update);

            // The editor's form: the server's new image becomes the first product's image.
            CYDAVIK_PlayListItem edited = new CYDAVIK_PlayListItem { id = 6 };
            List<CYDAVIK_Component> mats = new List<CYDAVIK_Component>();
            // The five-argument form: name, remark, the materials list (kept by reference, as
            // Assert.Same checks), the product list and a new image; only product[0].image is
            // replaced, so "two.png" stays.
            edited.Update("n", "m", mats, new List<CYDAVIK_Product> { Product("old.png"), Product("two.png") }, "new.png");
            Assert.Equal("n", edited.name);
            Assert.Equal("m", edited.remark);
            Assert.Same(mats, edited.materials);
            Assert.Equal("new.png", edited.product[0].image);
            Assert.Equal("two.png", edited.product[1].image);
            Assert.True(edited.is_update);

            // No image, or no product: nothing to replace.
            edited.Update("n", "m", mats, new List<CYDAVIK_Product> { Product("keep.png") }, "");
            // An empty image string leaves the first product's image alone.
            Assert.Equal("keep.png", edited.product[0].image);
            // With an empty product list there is no first product to change, yet the name is
            // still updated.
            edited.Update("n2", "m", mats, new List<CYDAVIK_Product>(), "x.png");
            Assert.Equal("n2", edited.name);
            Assert.Empty(edited.product);
        }
    }
}
