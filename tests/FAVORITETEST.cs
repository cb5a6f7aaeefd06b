/*
 * xUnit check that a favorite tree node's m_iconno is worked out afresh from its kind, its
 * m_expand flag and its m_type each time it is read.
 */
using talrinix;
using Xunit;

// お気に入りツリーのアイコン（m_iconno を CONVERTER_FAVORITE_TVICON が LOGICALTYPE で引く）
public class FAVORITETEST
{
	[Fact]
	public void tree_icon_follows_type_and_expand()
	{
		// The two-argument constructor makes a folder node, whose icon depends only on m_expand.
		var dir = new FAVORITE_THREAD("フォルダ", null);
		Assert.Equal((int)FAVORITE_THREAD.LOGICALTYPE.DIR_CLOSE, dir.m_iconno);
		dir.m_expand = true;
		Assert.Equal((int)FAVORITE_THREAD.LOGICALTYPE.DIR_OPEN, dir.m_iconno);
		var th = new FAVORITE_THREAD("2ch.sc", "news", 100, "スレ", null);
		Assert.Equal((int)FAVORITE_THREAD.LOGICALTYPE.THREAD, th.m_iconno);
		// Setting m_type on a thread node switches its icon to the update or dropped variant.
		th.m_type = FAVORITE_THREAD.TV_UPDATE;
		Assert.Equal((int)FAVORITE_THREAD.LOGICALTYPE.THREAD_UPD, th.m_iconno);
		th.m_type = FAVORITE_THREAD.TV_DROPPED;
		Assert.Equal((int)FAVORITE_THREAD.LOGICALTYPE.THREAD_DROP, th.m_iconno);
		// The four-argument constructor makes a board node.
		Assert.Equal((int)FAVORITE_THREAD.LOGICALTYPE.BOARD, new FAVORITE_THREAD("2ch.sc", "news", "ニュース", null).m_iconno);
		// 知らない種別はアイコン無し
		th.m_type = 9;
		Assert.Equal(FAVORITE_THREAD.ICON_NONE, th.m_iconno);
	}
}
