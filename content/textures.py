#!/usr/bin/env python3
# Writes a blank placeholder PNG for every texture the code loads (MonoGame falls back to <name>.png when
# no .xnb exists). Sizes follow where the code reads Width/Height (notes/content.md section 1).
# Usage: python3 content/textures.py <OutDir>/Content
import os
import struct
import sys
import zlib

WHITE = (255, 255, 255, 255)
GREY = (128, 128, 128, 160)        # drawn on top of the scene: semi-transparent
PANEL = (40, 48, 72, 200)          # panels behind text
DARK = (20, 24, 40, 255)           # full-screen backgrounds
GLASS = (255, 255, 255, 24)        # full-size overlays

# name: (width, height, rgba)
TEXTURES = {
    'Textures/blank': (1, 1, WHITE),
    'Textures/button_a': (32, 32, GREY),
    'Textures/button_b': (32, 32, GREY),
    'Textures/message_box_bg': (64, 64, PANEL),

    'textures/controls': (640, 360, PANEL),
    'textures/controls_buttons': (200, 40, GREY),
    'textures/copyright': (400, 20, GREY),
    'textures/cursor2': (16, 16, WHITE),
    'textures/game_over': (400, 100, GREY),
    'textures/hex_background': (1280, 720, DARK),
    'textures/hex_background_blur': (1280, 720, DARK),
    'textures/level_summary_bg': (700, 400, PANEL),
    'textures/level_summary_title': (700, 400, GLASS),
    'textures/loading_timer': (306, 46, (255, 255, 255, 200)),
    'textures/pa_logo': (400, 200, GREY),

    'textures/credits/credits_background': (1280, 720, DARK),

    'textures/HUD/hud_bg_top': (1288, 110, PANEL),
    'textures/HUD/hud_bg_bottom': (1288, 160, PANEL),
    'textures/HUD/hud_wave_indicator': (150, 50, (255, 255, 255, 200)),
    'textures/HUD/hud_wave_indicator_multi': (150, 50, (255, 255, 255, 200)),
    'textures/HUD/hud_send_wave': (32, 32, WHITE),
    'textures/HUD/hud_level_icon': (16, 16, GREY),
    'textures/HUD/hud_level_icon_highlighted': (16, 16, WHITE),
    'textures/HUD/hud_meter': (100, 12, (255, 255, 255, 220)),
    'textures/HUD/hud_meter_bg': (100, 12, (64, 64, 64, 200)),
    'textures/HUD/hud_meter_upgrade': (100, 12, (255, 255, 255, 220)),
    'textures/HUD/hud_upgrade_overlay': (200, 80, GLASS),
    'textures/HUD/hud_select_buttons': (120, 66, GREY),
    'textures/HUD/hud_build_buttons': (120, 66, GREY),
    'textures/HUD/hud_send_wave_buttons': (120, 33, GREY),
    'textures/HUD/hud_popup_bg_left': (40, 120, PANEL),
    'textures/HUD/hud_popup_bg_right': (40, 120, PANEL),
    'textures/HUD/hud_popup_bg_tip': (560, 200, PANEL),
    'textures/HUD/hud_popup_clear': (120, 24, GREY),
    'textures/HUD/hud_popup_continue': (120, 24, GREY),
    'textures/HUD/hud_popup_hide_continue': (120, 24, GREY),

    'textures/Instructions/help_left_arrow': (32, 64, GREY),
    'textures/Instructions/help_left_arrow_hl': (32, 64, WHITE),
    'textures/Instructions/help_right_arrow': (32, 64, GREY),
    'textures/Instructions/help_right_arrow_hl': (32, 64, WHITE),
    'textures/Instructions/help_buttons': (200, 40, GREY),

    'textures/menu/menu_item_background': (320, 48, PANEL),
    'textures/menu/menu_item_highlight': (320, 48, (255, 255, 255, 80)),
    'textures/menu/menu_item_locked': (320, 48, (30, 30, 30, 200)),
    'textures/menu/menu_item_outline': (320, 48, (255, 255, 255, 48)),
    'textures/menu/menu_bg_darkblue': (64, 64, (16, 24, 64, 255)),
    'textures/menu/menu_bg_overlay': (1300, 732, (255, 255, 255, 16)),
    'textures/menu/menu_buttons': (214, 66, GREY),
    'textures/menu/menu_buttons_return': (214, 33, GREY),
    'textures/menu/menu_campaign_item_bg': (100, 100, PANEL),
    'textures/menu/menu_campaign_item_text': (100, 100, GLASS),
    'textures/menu/menu_campaign_item_hl': (100, 100, (255, 255, 255, 80)),
    'textures/menu/menu_campaign_item_locked': (100, 100, (30, 30, 30, 200)),
    'textures/menu/menu_campaign_medal': (32, 32, (255, 200, 64, 255)),
    'textures/menu/menu_spinbox_up_arrow': (32, 24, GREY),
    'textures/menu/menu_spinbox_up_arrow_hl': (32, 24, WHITE),
    'textures/menu/menu_spinbox_down_arrow': (32, 24, GREY),
    'textures/menu/menu_spinbox_down_arrow_hl': (32, 24, WHITE),
    'textures/menu/menu_options_slider_bg': (200, 24, GREY),
    'textures/menu/menu_options_slider_hl': (200, 24, (255, 255, 255, 200)),
    'textures/menu/menu_options_checkbox': (32, 32, WHITE),
    'textures/menu/menu_options_checkbox_bg': (32, 32, GREY),
    'textures/menu/menu_options_button_bg': (320, 48, PANEL),
    'textures/menu/menu_options_button_hl': (320, 48, (255, 255, 255, 80)),
    'textures/menu/menu_options_button_locked': (320, 48, (30, 30, 30, 200)),
    'textures/menu/menu_campaign_popup_bg_alt': (700, 180, PANEL),

    'textures/safe area/safe_area': (1152, 648, GLASS),
    'textures/safe area/safe_area_title': (500, 60, GREY),
    'textures/safe area/safe_area_text': (500, 60, GREY),
    'textures/safe area/safe_area_buttons': (200, 40, GREY),

    'textures/screenshots/campaign_1': (320, 180, (96, 96, 96, 255)),
}

# Grid tiles: one flat tint each, so tile kinds and the cursor (tinted yellow by its effect) tell apart.
for name, rgba in (('grid_normal', (96, 112, 144, 140)), ('grid_highlighted', (224, 224, 255, 200)),
                   ('grid_no_build', (150, 40, 40, 170)), ('grid_exit', (255, 120, 40, 200)),
                   ('grid_entrance', (60, 200, 90, 200)), ('grid_boosted', (170, 80, 255, 180)),
                   ('grid_cursor', WHITE), ('grid_cursor_bg', (255, 255, 255, 200)),
                   ('grid_cursor_offgrid', (255, 255, 255, 80))):
    TEXTURES['Textures/Grid/' + name] = (64, 64, rgba)

for i in range(1, 8):
    TEXTURES['textures/credits/credits_%02d' % i] = (600, 300, GREY)

for page, count in (('basics', 4), ('gametypes', 4), ('towers', 7), ('particles', 4), ('gridtiles', 3)):
    for i in range(1, count + 1):
        TEXTURES['textures/Instructions/help_%s_%d' % (page, i)] = (800, 450, PANEL)

for name in ('menu_title_alt', 'menu_gametypes_title', 'menu_campaign_title', 'menu_eternal_title',
             'menu_puzzle_title', 'menu_instructions_title', 'menu_options_title'):
    TEXTURES['textures/menu/' + name] = (600, 80, GREY)

for name in ('campaign', 'eternal', 'tutorial', 'trial'):
    TEXTURES['textures/menu/menu_gametype_popup_' + name] = (500, 150, PANEL)

# Every radial layer is drawn at the background's origin: all the same size.
TEXTURES['textures/radial menu/radial-background'] = (240, 260, PANEL)
for name in ('center', 'top', 'top-right', 'bottom-right', 'bottom', 'bottom-left', 'top-left',
             'icon-wall', 'icon-gun', 'icon-freeze', 'icon-laser', 'icon-boost', 'icon-burn', 'icon-teleport'):
    TEXTURES['textures/radial menu/radial-' + name] = (240, 260, GLASS)

# Level backdrops (Level.cs defaults) plus "black" (no level): one dark layer, two faint layers over it.
for name in ('matrix', 'circuit', 'crackly', 'stained_glass', 'topo', 'squares', 'cloudy', 'lego', 'points', 'black'):
    TEXTURES['textures/backdrops/backdrop_%s_1' % name] = (1280, 720, (0, 0, 0, 255) if name == 'black' else DARK)
    TEXTURES['textures/backdrops/backdrop_%s_2' % name] = (1280, 720, (255, 255, 255, 0 if name == 'black' else 16))
    TEXTURES['textures/backdrops/backdrop_%s_3' % name] = (1280, 720, (255, 255, 255, 0 if name == 'black' else 16))

PARTICLES = ('coin_particle', 'creep_particle_cloudy', 'creep_particle_cross', 'creep_particle_hex',
             'creep_particle_rings', 'creep_particle_small', 'creep_particle_sparks', 'creep_particle_white',
             'fire', 'tower_particle_snowflake')


def png(width, height, rows):
    def chunk(kind, data):
        return struct.pack('>I', len(data)) + kind + data + struct.pack('>I', zlib.crc32(kind + data))
    raw = b''.join(b'\0' + row for row in rows)
    return (b'\x89PNG\r\n\x1a\n' + chunk(b'IHDR', struct.pack('>IIBBBBB', width, height, 8, 6, 0, 0, 0))
            + chunk(b'IDAT', zlib.compress(raw, 9)) + chunk(b'IEND', b''))


def write(root, name, data):
    path = os.path.join(root, name + '.png')
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, 'wb') as f:
        f.write(data)


def main(root):
    for name, (w, h, rgba) in TEXTURES.items():
        write(root, name, png(w, h, [bytes(rgba) * w] * h))
    # Particles: white, alpha fading from the centre to the edge.
    size = 32
    rows = []
    for y in range(size):
        row = bytearray()
        for x in range(size):
            d = (((x + 0.5 - size / 2) ** 2 + (y + 0.5 - size / 2) ** 2) ** 0.5) / (size / 2)
            row += bytes((255, 255, 255, int(255 * max(0.0, 1.0 - d))))
        rows.append(bytes(row))
    for name in PARTICLES:
        write(root, 'Textures/Particles/' + name, png(size, size, rows))


if __name__ == '__main__':
    main(sys.argv[1])
